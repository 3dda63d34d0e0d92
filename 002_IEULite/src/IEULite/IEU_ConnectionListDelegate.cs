/*
 * Callbacks for changes to the connection list and to its search state; four of them take an int
 * index.
 */
namespace IEULite
{
	public interface IEU_ConnectionListDelegate
	{
		void didUpdateConnectionList();
		void didUpdateSearchConnection();
		void didAddGroup(int index);
		void didUpdateGroup(int index);
		void didAddConnection(int index);
		void didUpdateConnection(int index);
	}
}
