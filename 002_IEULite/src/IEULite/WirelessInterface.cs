namespace IEULite
{
    /// <summary>
    /// <para>WirelessInterface class.</para>
    /// <para>indicates the information of Wireless Interface.</para>
    /// </summary>
    public class WirelessInterface
    {
		/// <summary>
		/// <para>Wireless Interface.</para>
		/// <list type="WirelessInterface">
		/// <item>
		///     <description>Constructor.</description>
		/// </item>
		/// </list>
		/// </summary>
		/// <param name="numObInterfaces">number of wireless interface.</param>
		public WirelessInterface(int numObInterfaces)
        {
            // Stored as given with no range check, so zero or negative counts are kept.
            _numObInterfaces = numObInterfaces;
        }
        /// <summary>
        /// Set only by the constructor, so each instance keeps one fixed count.
        /// </summary>
        int _numObInterfaces;
	}
}
