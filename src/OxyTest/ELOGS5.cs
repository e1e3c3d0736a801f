namespace OxyTest
{
    /// <summary>
    /// Structure for status elog parameter
    /// </summary>
    public class ELOGS5 : ELOG
    {
        public byte[] usP350 = new byte[18];
        public byte[] ucReserve = new byte[3];
        public string Desc
        {
            get
            {
                string descr = "Pump part number: ";
                // A zero first byte means no part number was stored and yields "N/A".
                if (usP350[0] == 0)
                {
                    descr += "N/A";
                    return descr;
                }
                // Each byte becomes one character, up to the first zero or all 18 bytes.
                for (int x = 0; x < 18; x++)
                {
                    if (usP350[x] == 0) break;
                    else
                        descr += ((char)usP350[x]).ToString();
                }
                return descr;
            }
        }
    }
}
