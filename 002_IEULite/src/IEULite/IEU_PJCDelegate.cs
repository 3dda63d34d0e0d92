/*
 * A single callback that receives an IEU_PJCResult and returns a bool.
 */
namespace IEULite
{
    public interface IEU_PJCDelegate
    {
        bool didReceivePjcResult(IEU_PJCResult result);
    }
}
