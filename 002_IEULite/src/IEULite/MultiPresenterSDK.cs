/*
 * Empty subclass of IEULiteSDK with a private parameterless constructor, so only this class can
 * create it.
 */
namespace IEULite
{
    public class MultiPresenterSDK : IEULiteSDK
    {
		MultiPresenterSDK() {}
	}
}
