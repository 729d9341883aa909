/*
 * Exposes an Atom as base component and a BaseChanged event over Cameleon.
 */
namespace Jaltavan.Core
{
    public interface Cameleon {
        Atom BaseComponent {get;}
        event SingleEventHandler<Cameleon> BaseChanged;
    }
}
