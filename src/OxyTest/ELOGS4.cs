/*
 * Keeps a status log record's 18 serial-number bytes and 3 reserved bytes, and turns the serial
 * bytes into readable text.
 */
namespace OxyTest
{
    /// <summary>
    /// Structure for status elog parameter
    /// </summary>
    public class ELOGS4 : ELOG
    {
        public string Desc
        {
            get
            {
                string info = "";
                info += "Pump serial number: ";
                // A zero first byte means no serial number is stored, so the text ends in "N/A".
                if (SerialNumberBytes[0] == 0)
                {
                    info += "N/A";
                    return info;
                }
                // Copies up to 18 bytes and stops at the first zero byte, so bytes 'A','B',0 give
                // "AB".
                for (int i = 0; i < 18; i++)
                {
                    if (SerialNumberBytes[i] == 0) break;
                    info += ((char)SerialNumberBytes[i]).ToString();
                }
                return info;
            }
        }
        public byte[] SerialNumberBytes = new byte[18];
        public byte[] ucReserve = new byte[3];
    }
}
