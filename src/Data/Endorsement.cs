/*
 * An endorsement's id and name, with its options as id and name pairs.
 */
using System.Collections.Generic;

namespace jalbeLia.Data
{
    public class Endorsement
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<KeyValuePair<int, string>> Options { get; set; }
    }
}
