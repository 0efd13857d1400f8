/*
 * Each lookup builds a new database instance for the given context name; Default uses the
 * "_DEFAULT_" name, which is also SetDB's default.
 */
namespace DrareVia.Core.Persistence
{
    public class DSDatabaseContext
    {
        public DSPersistence.DSDatabaseInstance Default
        {
            get { return this["_DEFAULT_"]; }
        }

        public DSPersistence.DSDatabaseInstance this[string contextName]
        {
            get
            {
                return new DSPersistence.DSDatabaseInstance(contextName);
            }
        }
    }
}
