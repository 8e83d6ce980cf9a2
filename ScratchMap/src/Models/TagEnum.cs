/*
 * Values are powers of two, so tags combine bitwise; food|shop gives 40.
 */
using System;

namespace ScratchMap.Models
{
    [Flags]
    public enum TagEnum
    {
        Undefined = 0,
        interesting = 1,
        child = 2,
        photo = 4,
        food = 8,
        hotel = 16,
        shop = 32
    }
}
