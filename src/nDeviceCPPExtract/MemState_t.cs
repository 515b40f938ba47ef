using System;


namespace nDeviceCPPExtract
{
    /// <summary>
    /// Plain field record of heap statistics; no consistency between fields is enforced.
    /// </summary>
    public class MemState_t
    {
        /// <summary>
        ///     aggregate heap size
        /// </summary>
        public UInt64 Size;
        /// <summary>
        ///     num of free blocks
        /// </summary>
        public UInt64 nFreeBlocks;
        /// <summary>
        ///     biggest free block
        /// </summary>
        public UInt64 LargestBlockSize;
        /// <summary>
        ///     free pooled space
        /// </summary>
        public UInt64 Free;

        public override string ToString()
        {
            UInt64 free;
            UInt64 size = this.Size;
            UInt64 allocated;
            // Allocated is Size minus Free, e.g. Size=1000, Free=300 gives 700. UInt64 subtraction
            // wraps to a huge value if Free exceeds Size, unless checked arithmetic is on.
            allocated = size - Free;
            free = Free;
            UInt64 LargestBlockSize = this.LargestBlockSize;


            // Output is "Size=..; nFreeBlocks=..; LargestBlockSize=..; Free=..; Allocated=..",
            // values in the units the fields hold.
            return String.Concat(String.Concat(String.Concat(String.Concat(String.Concat(String.Concat(String.Concat(String.Concat("Size="+size.ToString(),"; nFreeBlocks="), nFreeBlocks.ToString()), "; LargestBlockSize="), LargestBlockSize.ToString()), "; Free="), free.ToString()), "; Allocated="), allocated.ToString());
        }
    }

}
