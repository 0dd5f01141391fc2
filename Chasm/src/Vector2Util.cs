/*
 * Static unit direction vectors whose getters each build a new Vector2. Up is (0, 1) and Down is
 * (0, -1), so positive Y counts as up here, while Left and Right lie along X.
 */
using Microsoft.Xna.Framework;

namespace Chasm
{
  public static class Vector2Util
  {
    #region Up
    static public Vector2 Up
    {
      get
      {
        return new Vector2( 0, 1 );
      }
    }
    #endregion Up

    #region Down
    static public Vector2 Down
    {
      get
      {
        return new Vector2( 0, -1 );
      }
    }
    #endregion Down

    #region Left
    static public Vector2 Left
    {
      get
      {
        return new Vector2( -1, 0 );
      }
    }
    #endregion Left

    #region Right
    static public Vector2 Right
    {
      get
      {
        return new Vector2( 1, 0 );
      }
    }
    #endregion Right
  }
}
