/*
 * A mutable struct that wraps a single public ushort field named Value.
 */
namespace ValueTypes
{
    internal struct WordValue
    {
        public ushort Value;
    }
}
