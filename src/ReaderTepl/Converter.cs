/*
 * Turns a JSON message into a byte packet by reading the Base64 field BufferData. One variant
 * appends to the decoded bytes the result of PulsarM2.Checksum, a device-type byte and the
 * constant 221. The other returns the decoded bytes alone.
 */
using Newtonsoft.Json.Linq;
using PulsarWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ReaderTepl
{
    public class Converter
    {
        /// <summary>
        /// Поле порта LoRaWAN в JSON-сообщении ChirpStack
        /// </summary>
        public const string JsonField_port = "fPort";


        public Converter()
        {

        }

        /// <summary>
        /// Any failure, such as a missing or non-Base64 BufferData, makes the method return null
        /// instead of throwing.
        /// </summary>
        public static byte[] FromJsonObject(JObject json)
        {
            try
            {
                byte[] pack = Convert.FromBase64String(json["BufferData"].ToString());
                byte typedeviec = 0;
                // A missing or empty TypeDevice makes Select or Max throw, so the type byte falls
                // back to 0. For example, [3, 5] gives 5.
                try
                {
                    typedeviec = (byte)json["TypeDevice"].Select(x => (sbyte)x).Max();
                }
                catch
                {
                    typedeviec = 0;
                }

                // The result is laid out as decoded bytes, then the checksum bytes, then the type
                // byte, then 221.
                return new List<byte>()
                .Concat(new byte[0])
                .Concat(pack)
                .Concat(PulsarM2.Checksum(pack, pack.Length, 0))
                .Concat(new byte[] { typedeviec, 221 })
                .ToArray();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns only the decoded BufferData, with no checksum or trailer.
        /// </summary>
        public static byte[] FromJsonObject22(JObject json)
        {
            try
            {
                byte[] pack = Convert.FromBase64String(json["BufferData"].ToString());

                return new List<byte>()
                .Concat(new byte[0])
                .Concat(pack)
                .ToArray();
            }
            catch
            {
                return null;
            }
        }

    }
}
