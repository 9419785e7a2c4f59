/*
 * A generic wrapper that holds one public Value of any type as an ISerializable.
 */
namespace ToolBox.Serialization
{
	public class Item<T> : ISerializable
   {
      public T Value;
   }
}
