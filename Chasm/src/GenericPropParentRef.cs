/*
 * A prop base that records the owning room instance's id, when one is given, and then runs the
 * parameterless Initialize.
 */
using welsalor.common.Debug;
using welsalor.common.Scripting;
using welsalor.common.Scripting.Attributes;
using Chasm.Gameplay;
using Microsoft.Xna.Framework;
using welsalor.common;

namespace Chasm
{
  public class GenericPropParentRef : GenericProp
  {
    [JsonIgnore]
    protected int ParentInstanceId;

    public virtual void Initialize( RoomInstance instance )
    {
      if ( instance != null ) 
      {
        // With a null instance, ParentInstanceId keeps its previous value.
        ParentInstanceId = instance.Id;
      }
      Initialize();
    }
  }
}
