/*
 * Holds a question's integer Id and nothing else.
 */
namespace DrareVia.Core.Models
{
    public class Question
    {
        public int Id { get; set; }
    }
}
