/*
 * Declares the TaskComplete delegate, which takes a Task and an Exception and returns nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discord.Runtime
{
    public delegate void TaskComplete(Task task, Exception error);
}
