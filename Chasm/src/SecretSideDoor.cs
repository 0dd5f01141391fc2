/*
 * Adds a public IsUsed flag to the generic door.
 */
using welsalor.common.Debug;

namespace Chasm
{
  [Category( "Interactive" )]
  public class SecretSideDoor : GenericDoor
  {
    public bool IsUsed = false;
  }
}
