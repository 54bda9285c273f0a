/*
 * Holds a single formula string in a settable property.
 */
namespace dalnoRex.Models;

public class FavoriteFormula
{
	public string Formula { get; set; }
}
