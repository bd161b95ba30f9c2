/*
 * Holds a code and a unit as two settable strings, with no logic of its own.
 */
namespace ERespondent.CLS.ViewModel
{
    public class DirectionViewModel
    {
        public string Code { get; set; }
        public string Unit { get; set; }

    }
}
