/*
 * Contract for data that converts to and from byte arrays and JSON.
 */
namespace RenteVia
{
  public interface IToolOpData
  {
    byte[] ToArray();
    void FromArray(byte[] array);
    string ToJSON();
    void FromJSON(string json);
  }
}
