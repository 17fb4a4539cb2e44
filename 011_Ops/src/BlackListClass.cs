/*
 * Holds a shared, initially empty static list of pairs of long values, each a plain two-property
 * holder.
 */
using System.Collections.Generic;

namespace Ops
{
    public class IntPair
    {
        public long first {get;set;}
        public long second { get; set; }
    }
    public class BlackListClass
    {
        static public readonly List<IntPair> Keys = new List<IntPair>();
        
        public BlackListClass() { }
    }
}
