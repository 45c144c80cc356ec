using System;

namespace TorviTra
{
    public sealed class ByteArrayConverter {
        /// <summary>
        /// Raw deserialization of a byte array into an object
        /// <param name="rawData">Byte array holding the serialized object</param>
        /// <param name="position">Start position of the object within the array</param>
        /// <param name="anyType">Type of the object to be deserialized</param>
        /// <returns>the deserialized object, or null if there are not enough bytes</returns></summary>
        public static object RawDeserialize(byte[] rawData, int position, Type anyType) {
            // The size is the marshalled size of the type, which can differ from its managed size;
            // it sets how many bytes are consumed.
            int rawsize = System.Runtime.InteropServices.Marshal.SizeOf(anyType);
            // Returns null rather than reading past the end of rawData.
            if(rawsize > (rawData.Length - position)) {
                return null;
            }
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
            System.Runtime.InteropServices.Marshal.Copy(rawData, position, buffer, rawsize);
            object retobj = System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, anyType);
            // The structure is copied out before the buffer is freed, so the returned object does
            // not depend on the buffer.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        /// <summary>
        /// Do Raw Serilization of an object into byte array
        /// <param name="anything">Object to be serialized</param>
        /// <exception cref="System.Exception">Serialized Exception</exception>
        /// </summary>
        public static byte[] RawSerialize(object anything) {
            byte[] rawdatas;
            try {
                int rawsize;
                // Uses the marshalled size of the instance; the output array has exactly that
                // length.
                rawsize = System.Runtime.InteropServices.Marshal.SizeOf(anything);
                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(rawsize);
                System.Runtime.InteropServices.Marshal.StructureToPtr(anything, buffer, false);
                rawdatas = new byte[rawsize];
                System.Runtime.InteropServices.Marshal.Copy(buffer, rawdatas, 0, rawsize);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            } catch(Exception) {
                throw;
            }
            return rawdatas;
        }
    }
}
