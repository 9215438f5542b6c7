/*
 * Copies structs and text to and from a Stream as raw bytes using interop marshaling. Nothing is
 * written besides the data itself: no header, no count and no length. A reader must therefore know
 * the type and the number of elements or bytes that were written. ReadStruct and ReadStructArray
 * return null on a null stream or a short read, and the writers return false on a null stream.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dapper;
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CAMData.Data.Serialization
{
    public static class MemoryStreamHelper
    {
        #region "readers"
        /// <summary>
        /// Reads Marshal.SizeOf(T) bytes, which is the unmanaged size and can differ from the
        /// managed one. It pins the buffer so PtrToStructure reads from a fixed address, and the
        /// handle is freed even if the conversion throws.
        /// </summary>
        public static T? ReadStruct<T>(Stream stream) where T : struct
        {
            if (stream == null) return null;
            int TSize = Marshal.SizeOf(typeof(T));
            byte[] byteArray = new byte[TSize];
            // When one Read call returns fewer bytes, for example at the end of the stream, the
            // method returns null rather than a partly filled struct.
            if (stream.Read(byteArray, 0, TSize) != TSize) return null;
            GCHandle pinHandle = GCHandle.Alloc(byteArray, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(pinHandle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                pinHandle.Free();
            }
        }

        /// <summary>
        /// Reads TSize*ArrayLength bytes, for example 48 for four 12-byte structs, and copies them
        /// straight into the pinned result array. Pinning throws for element types that aren't
        /// blittable.
        /// </summary>
        public static T[] ReadStructArray<T>(Stream stream, int ArrayLength) where T : struct
        {
            if (stream == null) return null;
            int TSize = Marshal.SizeOf(typeof(T));
            int BufferSize = TSize * ArrayLength;
            byte[] byteArray = new byte[BufferSize];
            T[] retArray = new T[ArrayLength];
            if (stream.Read(byteArray, 0, BufferSize) != BufferSize) return null;

            GCHandle pinHandle = GCHandle.Alloc(retArray, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(byteArray, 0, pinHandle.AddrOfPinnedObject(), byteArray.Length); //BufferSize Vs. byteArray.Length
                return retArray;
            }
            finally
            {
                pinHandle.Free();
            }
        }
        /// <summary>
        /// The caller must pass the exact byte count, because WriteTextBytes writes no length. The
        /// bytes are decoded with Encoding.Default, the same encoding the writer uses.
        /// </summary>
        public static string ReadTextBytes(Stream stream, int TextLengthInBytes)
        {
            byte[] byteArray = new byte[TextLengthInBytes];

            stream.Read(byteArray, 0, TextLengthInBytes);
            return System.Text.Encoding.Default.GetString(byteArray);
        }

        #endregion

        #region "writers"
        public static bool WriteStruct<T>(Stream stream, T item) where T : struct
        {
            if (stream == null) return false;

            int TSize = Marshal.SizeOf(typeof(T));
            byte[] byteArray = new byte[TSize];
            IntPtr TPointer = Marshal.AllocHGlobal(TSize);
            try
            {
                // Passing false leaves the freshly allocated buffer's contents alone, since it
                // holds nothing to free.
                Marshal.StructureToPtr(item, TPointer, false);
                Marshal.Copy(TPointer, byteArray, 0, TSize);
                stream.Write(byteArray, 0, byteArray.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(TPointer);
            }
            return true;
        }

        public static bool WriteStructArray<T>(Stream stream, T[] Array) where T : struct
        {
            if (stream == null) return false;

            int ArrayLength = Array.Length;
            int SizeOfT = Marshal.SizeOf(typeof(T));
            byte[] byteArray = new byte[SizeOfT * ArrayLength];
            IntPtr TPointer = Marshal.AllocHGlobal(SizeOfT * ArrayLength);

            try
            {
                for (int i = 0; i < ArrayLength; i++)
                {
                    // The same buffer is reused for each element. From the second element on,
                    // passing true frees whatever the previous struct left there before it is
                    // overwritten.
                    Marshal.StructureToPtr(Array[i], TPointer, i > 0);
                    Marshal.Copy(TPointer, byteArray, i * SizeOfT, SizeOfT);
                }
                stream.Write(byteArray, 0, byteArray.Length); //BufferSize Vs. byteArray.Length
                return true;
            }
            catch
            {
                // Any marshaling or write failure becomes false, and the finally block still frees
                // the buffer.
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(TPointer);
            }
        }

        public static bool WriteTextBytes(Stream stream, string Text)
        {
            // An empty string writes nothing and returns false, just like a null stream.
            if (stream == null || string.IsNullOrEmpty(Text)) return false;
            byte[] byteArray = System.Text.Encoding.Default.GetBytes(Text);
            stream.Write(byteArray, 0, byteArray.Length);
            return true;
        }
        #endregion
    }
}
