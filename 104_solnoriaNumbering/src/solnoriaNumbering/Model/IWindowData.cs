/*
 * Contract for a named item with a three-state check and a visibility flag.
 */
namespace solnoriaNumbering.Model
{
   public interface IWindowData
   {
      string Name { get; set; }

      bool? IsChecked { get; set; }

      bool IsVisible { get; set; }
   }
}
