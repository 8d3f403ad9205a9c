/*
 * Phases an encoder job can be in; None means no active phase.
 */
namespace VideoConverter.Enumerations
{
  public class EncoderPhases
  {
    public enum EncoderPhase
    {
      None,
      Encoding,
      Burning,
      Erase,
      Waiting,
      Uploading
    }
  }
}
