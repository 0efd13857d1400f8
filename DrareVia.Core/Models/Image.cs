/*
 * Holds an image's integer Id and nothing else.
 */
using Newtonsoft.Json;

namespace DrareVia.Core.Models
{
    public class Image
    {
        public int Id { get; set; }
    }
}
