/*
 * Looks up the term definitions linked to a question by joining ZQUESTIONSTERMS to ZDEFINITIONS on
 * term id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;

namespace DrareVia.Core.Repositories
{
    public class TermsRepository : ITermsRepository
    {
        private IDSPersistence persistence;

        public TermsRepository(IDSPersistence persistence)
        {
            this.persistence = persistence;
        }

        public IEnumerable<string> GetDefinitionsForQuestionId(int questionId)
        {
            string getDefinitionQuery = new StringBuilder()
                                            .AppendLine("SELECT ZQUESTIONID, ZQUESTIONSTERMS.ZTERMID, ZDEFINITION")
                                            .AppendLine("FROM ZQUESTIONSTERMS")
                                            .AppendLine("INNER JOIN ZDEFINITIONS ON ZQUESTIONSTERMS.ZTERMID = ZDEFINITIONS.ZTERMID")
                                            .AppendLine(string.Format("WHERE ZQUESTIONID={0}", questionId))
                                            .ToString();

            // Only the ZDEFINITION column is kept, converted to strings and materialized into an
            // array. A question with no linked terms gives an empty array, and each joined row
            // yields one string.
            return persistence.RunQuery(getDefinitionQuery).Select(d => Convert.ToString(d["ZDEFINITION"])).ToArray();
        }
    }
}
