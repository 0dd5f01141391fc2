/*
 * Marker attribute with no data; only its presence on a target counts.
 */
using System;

namespace Discord.Debug
{
    public class IgnoreEnemy : Attribute
    {
    }
}
