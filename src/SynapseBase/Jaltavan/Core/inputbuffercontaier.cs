/*
 * Named holder of buffered input Signals, with switchable buffering, a port count, flushing and
 * clearing.
 */
namespace Jaltavan.Core {
	public interface InputBufferContaier : NamedItem {

        Signal[] GetBufferedInputs();
		
		bool InputBufferingEnabled {get;set;}

		int PortCount {get;}	

		Signal[] Flush();

		void Clear();
	}
}
