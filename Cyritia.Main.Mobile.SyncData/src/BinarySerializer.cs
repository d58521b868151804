using System.IO;
using Cyritia.Main.Mobile.Server;

namespace Cyritia.Main.Mobile.SyncData
{
    /// <summary>
    /// Accumulates a sync payload in memory; Position may be moved back to discard a partly written
    /// table.
    /// </summary>
    public class BinarySerializer
    {
        private readonly MemoryStream _ms = new MemoryStream(16384);

        public int DataItemsSerialized { get; set; }

        public void WriteData(byte data)
        {
            _ms.WriteByte(data);
        }

        /// <summary>
        /// Empty arrays are logged and skipped, so nothing is written for them; a null array
        /// throws.
        /// </summary>
        public void WriteData(byte[] data)
        {
            if (data.Length == 0)
            {
                DebugInfo.WriteLine(Server.DebugInfo.Sources.BinarySerializer, "(BinarySerializer.WriteData) Data was of length zero.");
                return;
            }
            _ms.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Add a binary serializer to this binary serializer.
        /// </summary>
        /// <param name="bs">Binary serializer</param>
        public void Add(BinarySerializer bs)
        {
            this.WriteData(bs.GetBinaryData());
            DataItemsSerialized++;
        }

        /// <summary>
        /// Lisää binaryserialisoijan tähän. Jos binaryserialisoijassa on kuvastoon verrattavia tuloksia, niin lisäys suoritetaan. Lisäksi DataItems kasvatetaan yhdellä.
        /// </summary>
        /// <param name="bs"></param>
        public void AddIfContainsSerializedItems(BinarySerializer bs)
        {
            // Null or empty child serializers are skipped, so they add no bytes and no item count.
            if (bs == null) return;
            if (bs.DataItemsSerialized > 0)
            {
                Add(bs);
            }
        }

        public byte[] GetBinaryData()
        {
            // Truncating to Position first drops bytes left past a rolled-back point before
            // copying out.
            _ms.SetLength(_ms.Position);
            return _ms.ToArray();
        }

        public long Position
        {
            get { return _ms.Position; }
            set
            {
                _ms.Position = value;
            }
        }
    }
}
