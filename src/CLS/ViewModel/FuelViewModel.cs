/*
 * Carries a single settable fuel code string and has no behaviour of its own.
 */
namespace ERespondent.CLS.ViewModel
{
    public class FuelViewModel
    {
        public string CodeFuel { get; set; }


    }
}
