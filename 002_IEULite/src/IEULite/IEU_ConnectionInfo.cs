/*
 * Immutable record of connection settings (name, IPv4 address text, PIN code, SSID and security
 * key) that only code in the same assembly can create, through the internal constructor; outside
 * callers can read each value through a get-only property but never change it.
 */
namespace IEULite
{
    public class IEU_ConnectonInfo
    {
        private string _name;
        private string _ipV4AddrStr;
        private string _pinCode;
        private string _ssid;
        private string _securityKey;

        internal IEU_ConnectonInfo( string name, string ipV4AddrStr, string pinCode, string ssid, string securityKey)
        {
            _name = name;
            _ipV4AddrStr = ipV4AddrStr;
            _pinCode = pinCode;
            _ssid = ssid;
            _securityKey = securityKey;
        }

        public string name
        {
            get { return _name; }
        }

        public string ipV4AddrStr
        {
            get { return _ipV4AddrStr; }
        }
        public string pinCode
        {
            get { return _pinCode; }
        }
        public string ssid
        {
            get { return _ssid; }
        }
        public string securityKey
        {
            get { return _securityKey; }
        }
    }
}
