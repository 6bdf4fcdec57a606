/*
 * Serializable record of one price band, holding its number, identifier and maximum price, set
 * through a constructor or the properties.
 */
using System;

namespace SoldaTix
{
    [Serializable()]
    public class PriceBand
    {
        public PriceBand(){ }

        public PriceBand(int bandNum, string bandId, double maximumPrice)
    {
        BandNum = bandNum;
        BandId = bandId;
        MaximumPrice = maximumPrice;
    }

    public int BandNum { get; set; }
    public string BandId { get; set; }
    public double MaximumPrice { get; set; }
}
}
