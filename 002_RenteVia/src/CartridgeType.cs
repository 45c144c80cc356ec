/*
 * Lists cartridge kinds, with zero meaning no kind has been set.
 */
namespace RenteVia
{
  public enum CartridgeType
  {
    Unset = 0,
    APX201 = 1,
    AXE = 2,
    AXF = 3,
    AXG = 4
  }
}
