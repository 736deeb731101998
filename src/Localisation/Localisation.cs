// The namespace of the program's translations. The library uses nothing from it yet; the
// hardware operations import it.
namespace Localisation
{
}
