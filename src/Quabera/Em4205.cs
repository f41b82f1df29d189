/*
 * Sends EM4205 transponder commands through the reader. It reads and writes 32-bit blocks as eight
 * hex digits, logs in with a password, sets protection, and configures coding, data rate and last
 * block on the reader or the tag. Each request is a fixed command prefix followed by hex-formatted
 * arguments. Replies that are parsed have their first four characters dropped.
 */
using System;

namespace Quabera
{
    public class Em4205 : TransponderProtocolBase
    {
        internal Em4205(Reader reader): base(reader) {
        }

        /// <summary>
        /// Reads block 1.
        /// </summary>
        public uint GetUid() {
            return Read(1);
        }


        /// <summary>
        /// The request carries the first and last block numbers as two hex digits each, and the
        /// reply is cut into consecutive 8-digit hex words. For example, start 3 with count 2 sends
        /// "0304". Reply characters 0–7 give block 3 and characters 8–15 give block 4.
        /// </summary>
        public UInt32[] Read(Byte start, Byte count = 1) {
            UInt32[] result = new UInt32[count];

            string readResult = _reader.StxEtxRequest("4410s" + start.ToString("X2") + ((start+count) - 1).ToString("X2")).Substring(4);
            for (int m = 0; m < count; m++) {                
                    result[m] = UInt32.Parse(readResult.Substring(8 * m, 8), System.Globalization.NumberStyles.HexNumber);                
            }

            return result;
        }

        public UInt32 Read(Byte block) {
            return Read(block, 1)[0];
        }

        public void Write(Byte block, UInt32 data) {
            _reader.StxEtxRequest("5410" + block.ToString("X2") + data.ToString("X8"));
        }

        public void Login(UInt32 password) {
            _reader.StxEtxRequest("6412" + password.ToString("X8"));
        }

        public void Protect(Em4205Protection protection) {
            _reader.StxEtxRequest("6413" + protection.ToString("X"));
        }

        public void ConfigureReader(Em4205Coding coding, Em4205DataRate datarate, Byte last = 0) {
            // The first character of the coding enum's hex text is dropped. GetReaderConfiguration
            // reads the settings back as one hex digit for coding, then two for data rate, then
            // two for last.
            _reader.StxEtxRequest("6416" + coding.ToString("X").Substring(1) + datarate.ToString("X") + last.ToString("X2"));
        }

        public void ConfigureReader(Em4205Config config){
            ConfigureReader(config.coding, config.datarate, config.last);
	    }

        /// <summary>
        /// Reply layout after the prefix: character 0 is coding, characters 1–2 are data rate, and
        /// characters 3–4 are last.
        /// </summary>
        public Em4205Config GetReaderConfiguration() {
            string readResult = _reader.StxEtxRequest("6417").Substring(4);
            Em4205Config res = new Em4205Config() {
                coding = (Em4205Coding)Byte.Parse(readResult.Substring(0, 1), System.Globalization.NumberStyles.HexNumber),
                datarate = (Em4205DataRate)Byte.Parse(readResult.Substring(1, 2), System.Globalization.NumberStyles.HexNumber),
                last = Byte.Parse(readResult.Substring(3, 2), System.Globalization.NumberStyles.HexNumber)
            };

            return res;
        }

        public void Configure(Em4205Coding coding, Em4205DataRate datarate, Byte last, Boolean reader = true, Boolean tag = false) {
            // Bit 0 selects the reader and bit 1 the tag, written as one hex digit. For example,
            // reader and tag together give 3, and neither gives 0.
            int tar = 0;

            tar += reader ? 1 : 0;
            tar += tag ? 2 : 0;


            _reader.StxEtxRequest("6418" + tar.ToString("X1") + coding.ToString("X").Substring(1) + datarate.ToString("X") + last.ToString("X2"));


        }

        public void ConfigureReader(Em4205Config config, Boolean reader = true, Boolean tag = false){
            Configure(config.coding, config.datarate, config.last, reader, tag);
        }


    } 
}
