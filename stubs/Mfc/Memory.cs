// Stand-in for the C runtime's heap and MFC's memory and exception calls that Module1 makes: malloc, free,
// operator new and delete, memcpy_s, ___CxxCallUnwindDelDtor and the AfxThrow functions. Module1 keeps
// addresses in 32-bit ints, so every native object lives in one region mapped below 2 GB (mmap with
// MAP_FIXED_NOREPLACE, the same on x86-64 and Arm64); free gives the block back to that region. Left out:
// debug heaps, realloc, exception deletion and MFC's exception reporting.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal class CMemoryException : Exception
{
}

internal class CInvalidArgException : Exception
{
}

internal class CUserException : Exception
{
}

internal class COleException : Exception
{
    internal readonly int m_sc;

    internal COleException(int sc)
    {
        m_sc = sc;
    }
}

partial class Module1
{
    private const int RegionSize = 64 << 20;
    private static readonly int region = maplow();
    // Free blocks of the region as (address, size), sorted by address; used blocks by address.
    private static readonly List<KeyValuePair<int, int>> freeBlocks = new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(region, RegionSize) };
    private static readonly Dictionary<int, int> usedBlocks = new Dictionary<int, int>();

    [DllImport("libc", EntryPoint = "mmap")]
    private static extern nint mmap(nint addr, nuint length, int prot, int flags, int fd, nint offset);

    private static int maplow()
    {
        // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE.
        for (long address = 0x10000000; address < 0x80000000L - RegionSize; address += RegionSize)
        {
            nint mapped = mmap((nint)address, (nuint)RegionSize, 3, 0x02 | 0x20 | 0x100000, -1, 0);
            if (mapped == (nint)address)
            {
                return (int)mapped;
            }
        }

        throw new OutOfMemoryException("no free address range below 2 GB");
    }

    internal static unsafe void* malloc(uint size)
    {
        if (size > RegionSize)
            return null;
        int needed = (int)Math.Max(8u, (size + 7u) & ~7u);
        lock (freeBlocks)
        {
            for (int i = 0; i < freeBlocks.Count; i++)
            {
                KeyValuePair<int, int> block = freeBlocks[i];
                if (block.Value >= needed)
                {
                    if (block.Value == needed)
                        freeBlocks.RemoveAt(i);
                    else
                        freeBlocks[i] = new KeyValuePair<int, int>(block.Key + needed, block.Value - needed);
                    usedBlocks[block.Key] = needed;
                    return (void*)block.Key;
                }
            }
        }

        return null;
    }

    internal static unsafe void free(void* memory)
    {
        int address = (int)memory;
        lock (freeBlocks)
        {
            int size;
            if (address == 0)
                return;
            // The C runtime's free fails on an address that malloc did not give out.
            if (!usedBlocks.TryGetValue(address, out size))
                throw new InvalidOperationException("free: not an allocated block");
            usedBlocks.Remove(address);
            int i = freeBlocks.FindIndex(b => b.Key > address);
            if (i < 0)
                i = freeBlocks.Count;
            freeBlocks.Insert(i, new KeyValuePair<int, int>(address, size));
            // Joins the block with its free neighbours.
            if (i + 1 < freeBlocks.Count && address + size == freeBlocks[i + 1].Key)
            {
                freeBlocks[i] = new KeyValuePair<int, int>(address, size + freeBlocks[i + 1].Value);
                freeBlocks.RemoveAt(i + 1);
            }
            if (i > 0 && freeBlocks[i - 1].Key + freeBlocks[i - 1].Value == address)
            {
                freeBlocks[i - 1] = new KeyValuePair<int, int>(freeBlocks[i - 1].Key, freeBlocks[i - 1].Value + freeBlocks[i].Value);
                freeBlocks.RemoveAt(i);
            }
        }
    }

    internal static unsafe void* @new(uint size)
    {
        void* memory = malloc(size);
        if (memory == null)
        {
            AfxThrowMemoryException();
        }

        return memory;
    }

    internal static unsafe void delete(void* p)
    {
        free(p);
    }

    internal static unsafe int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count == 0)
            return 0;
        if (dest == null)
            return 22;
        if (src == null || destSize < count)
        {
            for (uint i = 0; i < destSize; i++)
                ((byte*)dest)[i] = 0;
            return src == null ? 22 : 34;
        }

        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }

    internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p)
    {
        dtor(p);
    }

    internal static void AfxThrowMemoryException()
    {
        throw new CMemoryException();
    }

    internal static void AfxThrowOleException(int sc)
    {
        throw new COleException(sc);
    }

    internal static void AfxThrowInvalidArgException()
    {
        throw new CInvalidArgException();
    }
}
