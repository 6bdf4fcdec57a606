/*
 * Pairs a can size index with its barcode. Equality and the hash code use only the index, so list
 * lookups treat two entries with the same index as duplicates, whatever their barcodes.
 */
namespace EvreRo.BaseBarcode
{
    public class CansizeBarcode
    {
        public int CanSizeIndex { get; set; }
        public string Barcode { get; set; }

        public CansizeBarcode(int canSizeIndex, string barcode)
        {
            CanSizeIndex = canSizeIndex;
            Barcode = barcode;
        }

        public bool Equals(CansizeBarcode other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other.CanSizeIndex == CanSizeIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check makes instances of derived types unequal to this one.
            if (obj.GetType() != typeof (CansizeBarcode)) return false;
            return Equals((CansizeBarcode)obj);
        }

        public override int GetHashCode()
        {
            return CanSizeIndex;
        }
    }
}
