/*
 * Keeps static tables of scriptable objects, keyed by runtime type and id, and turns edited
 * triggers into live behaviour. Load resolves each trigger's event by reflection and builds a
 * ScriptSeries for every condition group, plus validators from its conditions. It then attaches a
 * handler that checks the validators when the event fires and starts the numbered then-series or
 * else-series. Update advances the running series and the delayed actions once per frame. Objects
 * must be registered with AddObject and ScriptObjects filled before Load, and Reset must come
 * before loading again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using welsalor.common.Lists;
using welsalor.common.Scripting.Attributes;
using welsalor.common.Scripting.Helper;
using welsalor.common.Scripting.ScriptEditor;
using Microsoft.Xna.Framework;

namespace welsalor.common.Scripting
{
    [ScriptEntity(true)]
    public class ScriptEngine
    {
        /// <summary>
        /// Maps each runtime type to its id-to-object table. Objects with an id other than -1 are
        /// also listed under every base type.
        /// </summary>
        public static Dictionary<Type, Dictionary<int, object>> ScriptObjectsById =
            new Dictionary<Type, Dictionary<int, object>>();

        public static Dictionary<Type, Dictionary<object, ScriptTask>> TaskLookUp = 
            new Dictionary<Type, Dictionary<object, ScriptTask>>();

        /// <summary>
        /// Series that still have work left. Update removes each one as soon as it reports that it
        /// is finished.
        /// </summary>
        public static readonly List<ScriptSeries> TasksRunning = new List<ScriptSeries>();

        /// <summary>
        /// Keyed by the group number Load assigns. The handlers capture these numbers, so the
        /// tables must not be renumbered while the handlers are attached.
        /// </summary>
        public static Dictionary<int, ScriptSeries> ScriptActions = new Dictionary<int, ScriptSeries>();

        public static Dictionary<int, ScriptSeries> ScriptElseActions = new Dictionary<int, ScriptSeries>();

        public static List<ScriptObject> ScriptObjects = new List<ScriptObject>();

        /// <summary>
        /// Reused by Update to collect the indices of finished series without allocating a new list
        /// each frame.
        /// </summary>
        private static readonly List<int> _removeList = new List<int>();

        /// <summary>
        /// Per-item tick: the delay is reduced by the elapsed seconds and the action fires once it
        /// reaches zero or below. With a 0.5 delay and ticks of 0.2 it goes 0.3, then 0.1, then
        /// -0.1 and fires on the third tick. Clearing Action afterwards stops it from firing a
        /// second time. The return value is true while the item is still waiting.
        /// </summary>
        public static Pool<DelayedAction> DelayActionPool = new Pool<DelayedAction>(
            (action, f) =>
                {
                    action.Time -= f;
                    if (action.Time <= 0)
                    {
                        if (action.Action != null)
                        {
                            action.Action();
                            action.Action = null;
                        }
                        return false;
                    }
                    return true;
                });
        /// <summary>
        /// ScriptObjects is left alone; PreLoad is what clears it.
        /// </summary>
        public static void Reset()
        {
            Console.WriteLine("ScriptEngine.Reset() called");
            ScriptObjectsById.Clear();
            TaskLookUp.Clear();
            TasksRunning.Clear();
            ScriptActions.Clear();
            ScriptElseActions.Clear();
            DelayActionPool.Reset();
        }

        /// <summary>
        /// With id -1 the object is registered only under its exact runtime type, so a second
        /// unnumbered object of the same type throws.
        /// </summary>
        public static void AddObject(object o)
        {
            AddObject(o, -1);
        }

        /// <summary>
        /// Any id other than -1 is also recorded under every base type up to System.Object, so such
        /// ids must be unique across all types. Door 3 and Lamp 3 would collide under Object and
        /// throw.
        /// </summary>
        public static void AddObject(object o, int index)
        {
            Type t = o.GetType();

            if (!ScriptObjectsById.ContainsKey(t))
            {
                ScriptObjectsById.Add(t, new Dictionary<int, object>());
            }

            if (ScriptObjectsById[t].ContainsKey(index))
            {
                throw new Exception("Index allready exists");
            }

            ScriptObjectsById[t].Add(index, o);

            AddSubClasses(t, o, index);
        }

        /// <summary>
        /// Recurses up the BaseType chain and stops when it passes System.Object, whose BaseType is
        /// null.
        /// </summary>
        private static void AddSubClasses(Type t, object o, int index)
        {
            if (index == -1)
            {
                return;
            }
            var baseType = t.BaseType;
            if (baseType != null)
            {
                if (!ScriptObjectsById.ContainsKey(baseType))
                {
                    ScriptObjectsById.Add(baseType, new Dictionary<int, object>());
                }

                if (ScriptObjectsById[baseType].ContainsKey(index))
                {
                    throw new Exception("Index allready exists");
                }

                ScriptObjectsById[baseType].Add(index, o);
                AddSubClasses(baseType, o, index);
            }
        }

        /// <summary>
        /// Runs when a handler fires. A disabled series, or one already running, is left untouched,
        /// so a repeated event never restarts a run that is in progress. The first step runs at
        /// once through Update(0), and the series is queued only if it still has work left. The
        /// dictionary indexer throws for an unknown number.
        /// </summary>
        public static void PerformAction(int a)
        {
            ScriptSeries s = ScriptActions[a];
            if (s.Enabled && !s.IsRunning)
            {
                s.IsRunning = true;
                if (s.Update(0)) // if the script hasn't finished add it for processing
                {
                    TasksRunning.Add(s);
                }
            }
        }

        /// <summary>
        /// The action runs on the first Update after the delay, counting down by the seconds passed
        /// to Update.
        /// </summary>
        public static void DelayAction(Action a, float delay)
        {
            var action = DelayActionPool.Dequeue();
            action.Action = a;
            action.Time = delay;
        }

        /// <summary>
        /// Unlike PerformAction, this does not check Enabled or IsRunning before starting the
        /// series.
        /// </summary>
        public static void RunScriptSeries(ScriptSeries series)
        {
            series.IsRunning = true;
            if (series.Update(0)) // if the script hasn't finished add it for processing
            {
                TasksRunning.Add(series);
            }
        }

        public static void PerformElseAction(int a)
        {
            ScriptSeries s = ScriptElseActions[a];
            if (s.Enabled && !s.IsRunning)
            {
                s.IsRunning = true;
                if (s.Update(0)) // if the script hasn't finished add it for processing
                {
                    TasksRunning.Add(s);
                }
            }
        }

        /// <summary>
        /// Clears the trigger sources so they can be refilled before Load.
        /// </summary>
        public static void PreLoad()
        {
            Console.WriteLine("ScriptEngine.PreLoad() called");
            ScriptObjects.Clear();
        }

        /// <summary>
        /// Every condition group that is wired gets the next number, shared across all objects.
        /// ScriptActions always holds that number; ScriptElseActions holds it only when the group
        /// has else actions.
        /// </summary>
        public static void Load()
        {
            Console.WriteLine("ScriptEngine.Load() called");

            // The next group number. It restarts at 0 on every Load, so loading again without
            // Reset throws on a duplicate key in ScriptActions.
            int currentAction = 0;

            foreach (var scriptObject in ScriptObjects)
            {
                var scriptEvents = scriptObject.Triggers;

                for (int i = 0; i < scriptEvents.Count; i++)
                {
                    var scriptEvent = scriptEvents[i];

                    // Triggers with no condition groups get no handler and consume no number.
                    if (scriptEvent.Conditions.Count > 0)
                    {
                        // If the bare type name does not resolve, a fixed assembly name is
                        // appended and the lookup is retried. Condition and action types are
                        // resolved the same way.
                        var objectLookup = Type.GetType(scriptEvent.ObjectType);

                        if (objectLookup == null)
                        {
                            objectLookup = Type.GetType(scriptEvent.ObjectType + ", Chasm");
                        }

                        // A trigger whose type cannot be resolved, is not registered, or whose id
                        // is missing is skipped silently.
                        if (objectLookup != null && ScriptObjectsById.ContainsKey(objectLookup))
                        {
                            if (ScriptObjectsById[objectLookup].ContainsKey(scriptEvent.ObjectId))
                            {
                                var targetObject = ScriptObjectsById[objectLookup][scriptEvent.ObjectId];

                                var eventInfo = objectLookup.GetEvent(scriptEvent.MethodName);

                                // create the condition delegates

                                for (int j = 0; j < scriptEvent.Conditions.Count; j++)
                                {
                                    var condition = scriptEvent.Conditions[j];

                                    // A fresh list for each group, captured by that group's
                                    // handler.
                                    var delegatesList = new List<IValidator>();
                                    var typeGone = false;

                                    foreach (var conditionDefinition in condition.Conditions)
                                    {
                                        var typeLookup = Type.GetType(conditionDefinition.ObjectType);

                                        if (typeLookup == null)
                                        {
                                            typeLookup = Type.GetType(conditionDefinition.ObjectType + ", Chasm");
                                        }

                                        // Stays true once any condition in the group has an
                                        // unresolved type.
                                        typeGone |= typeLookup == null;

                                        switch (conditionDefinition.ConditionType)
                                        {
                                                #region Method

                                            // Requires the target type and id to be registered,
                                            // since the dictionary indexers throw otherwise. The
                                            // method must return bool.
                                            case ConditionType.Method:

                                                if (typeLookup != null)
                                                {
                                                    var refObject = ScriptObjectsById[typeLookup][conditionDefinition.ObjectId];

                                                    var mInfo = ReflectionHelper.GetMethodInfoByName(typeLookup,
                                                                                                     conditionDefinition.
                                                                                                         Property);

                                                    if (mInfo.ReturnType != typeof (bool))
                                                    {
                                                        throw new Exception("Invalid Condition method , must return a boolean");
                                                    }

                                                    var delType = ScriptingUtil.GetDelgateType(mInfo);

                                                    var mDelegate = Delegate.CreateDelegate(delType, refObject, mInfo);

                                                    var parameters = mInfo.GetParameters();

                                                    // Stored arguments are matched by position, so
                                                    // Parameters needs at least as many entries as the
                                                    // method has parameters. Each one is parsed from its
                                                    // string form: Vector2, Point and Rectangle go
                                                    // through ScriptingUtil, and anything else goes
                                                    // through its TypeConverter. For example, "3"
                                                    // becomes 3 for an int parameter.
                                                    var pNew = new object[parameters.Length];
                                                    for (int m = 0; m < parameters.Length; m++)
                                                    {
                                                        var pInfo = parameters[m];
                                                        var paramvalue = conditionDefinition.Parameters[m];

                                                        object paramType;
                                                        if (pInfo.ParameterType == typeof (Vector2))
                                                        {
                                                            paramType = ScriptingUtil.StringToVector2(paramvalue.ToString());
                                                        }
                                                        else if (pInfo.ParameterType == typeof (Point))
                                                        {
                                                            paramType = ScriptingUtil.StringToPoint(paramvalue.ToString());
                                                        }
                                                        else if (pInfo.ParameterType == typeof (Rectangle))
                                                        {
                                                            paramType = ScriptingUtil.StringToRectangle(paramvalue.ToString());
                                                        }
                                                        else
                                                        {
                                                            var tc = TypeDescriptor.GetConverter(pInfo.ParameterType);

                                                            paramType = tc.ConvertFrom(paramvalue.ToString());
                                                        }

                                                        pNew[m] = paramType;
                                                    }

                                                    // The operator text and the stored Value are bound
                                                    // into a validator that compares the method's result
                                                    // against Value each time the event fires.
                                                    var optype = ScriptingUtil.GetOperatorType(conditionDefinition.Operator);
                                                    var conditionMethod = new ConditionMethod(pNew, mDelegate, optype, conditionDefinition.Value);
                                                    delegatesList.Add(conditionMethod);
                                                }

                                                break;

                                                #endregion

                                                #region Field / Property

                                            case ConditionType.Comparison:
                                            default:
                                                if (typeLookup != null)
                                                {
                                                    var refObject = ScriptObjectsById[typeLookup][conditionDefinition.ObjectId];

                                                    var proInfo = typeLookup.GetProperty(conditionDefinition.Property);

                                                    var getMethod = proInfo.GetGetMethod();

                                                    var delType = ScriptingUtil.GetDelgateType(getMethod);

                                                    Delegate.CreateDelegate(delType, refObject, getMethod);

                                                    throw new Exception("not implemented");
                                                }
                                                break;

                                                #endregion
                                        }
                                    }

                                    // A group with a condition whose type is gone is skipped, as a trigger
                                    // whose type is gone is, rather than run without that condition.
                                    if (typeGone)
                                    {
                                        continue;
                                    }

                                    // The then-series is built even when the group has no
                                    // validators, so a bare trigger still has something to run.
                                    var ss = GetScriptSeries(condition.Actions);

                                    // A per-iteration copy for the closures. Capturing
                                    // currentAction itself would make every handler see its final
                                    // value and look up a number that was never added.
                                    int currentAction1 = currentAction;

                                    if (delegatesList.Count > 0)
                                    {
                                        var ssElse = GetScriptSeries(condition.ElseActions);

                                        Action handler = null;

                                        // An else-series is registered only when it has steps,
                                        // under the same number as the then-series.
                                        if (ssElse.Scripts.Count > 0)
                                        {
                                            ScriptElseActions.Add(currentAction, ssElse);

                                            if (handler == null)
                                            {
                                                // The validators are checked in order and the first
                                                // failure stops the check, so later conditions are
                                                // not evaluated. Any failure runs the else-series,
                                                // and only full success runs the then-series.
                                                handler = () =>
                                                    {
                                                        for (int k = 0; k < delegatesList.Count; k++)
                                                        {
                                                            if (!delegatesList[k].Validate())
                                                            {
                                                                PerformElseAction(currentAction1);
                                                                return;
                                                            }
                                                        }
                                                        PerformAction(currentAction1);
                                                    };
                                            }

                                        } // there are no 'else' actions to perform
                                        else
                                        {
                                            if (handler == null)
                                            {
                                                // A failed condition runs an else-series only if one
                                                // is registered under this number. Otherwise it does
                                                // nothing.
                                                handler = () =>
                                                    {
                                                        for (int k = 0; k < delegatesList.Count; k++)
                                                        {
                                                            if (!delegatesList[k].Validate())
                                                            {
                                                                if (ScriptElseActions.ContainsKey(currentAction1))
                                                                {
                                                                    PerformElseAction(currentAction1);
                                                                }
                                                                return;
                                                            }
                                                        }
                                                        PerformAction(currentAction1);
                                                    };
                                            }
                                        }

                                        // EventInfo.AddEventHandler requires the handler to match
                                        // the event's delegate type, so these events must be of
                                        // type Action.
                                        eventInfo.AddEventHandler(targetObject, handler);
                                    }
                                    else // no conditions just add the action to the event 
                                    {
                                        Action handler = null;

                                        if (handler == null)
                                        {
                                            // With no conditions, every firing of the event starts
                                            // the then-series.
                                            handler = () => PerformAction(currentAction1);
                                        }

                                        eventInfo.AddEventHandler(targetObject, handler);
                                    }

                                    // add the script to the lookup table
                                    ScriptActions.Add(currentAction, ss);

                                    // Only groups that were actually wired advance the number, so
                                    // a group skipped by typeGone leaves no gap.
                                    currentAction++;
                                }
                            }
                        }
                    }
                }
            }
            // After wiring, the trigger sources are dropped, so a later Load without refilling
            // attaches nothing.
            ScriptObjects.Clear();
            Console.WriteLine("ScriptEngine.Load() ended");
        }

        /// <summary>
        /// Turns an action list into a series of tasks in the same order. The special ScriptEngine
        /// names become built-in tasks. Any other action becomes a delegate, bound to its
        /// registered object or, failing that, to a static method. An action that resolves to
        /// neither is logged and left out.
        /// </summary>
        static ScriptSeries GetScriptSeries(List<ScriptAction> actions)
        {
            ScriptSeries currentSeries = new ScriptSeries();

            for (int i = 0; i < actions.Count; i++)
            {
                var scriptAction = actions[i];

                var typeLookup = Type.GetType(scriptAction.ObjectType);
                if (typeLookup == null)
                {
                    typeLookup = Type.GetType(scriptAction.ObjectType + ", Chasm");
                }

                if (typeLookup == typeof (ScriptEngine))
                {
                    var methodInfo = ReflectionHelper.GetMethodInfoByName(typeLookup, scriptAction.MethodName);

                    var parameters = methodInfo.GetParameters();

                    switch (scriptAction.MethodName)
                    {
                        case "TimeOut":

                            // TimeOut's float parameter drives the conversion, so "2.5" becomes
                            // 2.5f and produces a 2.5-second ScriptTimeout step.
                            var pInfo = parameters[0];

                            var paramvalue = scriptAction.Parameters[0];

                            object param = null;

                            if (pInfo.ParameterType == typeof (Vector2))
                            {
                                param = ScriptingUtil.StringToVector2(paramvalue.ToString());
                            }
                            else if (pInfo.ParameterType == typeof (Point))
                            {
                                param = ScriptingUtil.StringToPoint(paramvalue.ToString());
                            }
                            else if (pInfo.ParameterType == typeof (Rectangle))
                            {
                                param = ScriptingUtil.StringToRectangle(paramvalue.ToString());
                            }
                            else
                            {
                                var tc = TypeDescriptor.GetConverter(pInfo.ParameterType);

                                param = tc.ConvertFrom(paramvalue.ToString());
                            }

                            if (param != null)
                            {
                                var elaspedTime = (float) param;

                                var timeOutTask = new ScriptTimeout(elaspedTime);

                                currentSeries.Scripts.Add(timeOutTask);
                            }
                            break;

                        case "DisableScript":

                            // Disabling takes effect when this step is reached. The current run
                            // carries on, because Update never checks Enabled, but PerformAction
                            // refuses to start the series again.
                            var task = new ScriptActionTask(() => currentSeries.Enabled = false);
                            currentSeries.Scripts.Add(task);

                            break;
                    }
                }
                else
                {
                    var methodInfo = typeLookup != null ? ReflectionHelper.GetMethodInfoByName(typeLookup, scriptAction.MethodName) : null;

                    var delType = typeLookup != null ? ScriptingUtil.GetDelgateType(methodInfo) : null;

                    Delegate scriptDelegate = null;

                    object refObject = null;

                    // When the type is registered, the id must be too, or the indexer throws.
                    if (typeLookup != null && ScriptObjectsById.ContainsKey(typeLookup))
                    {
                        refObject = ScriptObjectsById[typeLookup][scriptAction.ObjectId];
                        scriptDelegate = Delegate.CreateDelegate(delType, refObject, methodInfo);
                    }

                    // A type with no registered objects falls back to a static method with the
                    // same name.
                    if (refObject == null)
                    {
                        if (typeLookup != null && methodInfo.IsStatic)
                        {
                            scriptDelegate = Delegate.CreateDelegate(delType, methodInfo);
                        }
                        else
                        {
                            if (typeLookup != null)
                            {
                                Debugger.Log(1, "ScriptEngine", "MissingType: " + typeLookup);
                            }
                            else
                            {
                                Debugger.Log(1, "ScriptEngine", "MissingType: ");
                            }
                        }
                    }

                    if (scriptDelegate != null)
                    {
                        var parameters = methodInfo.GetParameters();

                        var pNew = new object[parameters.Length];
                        // An Action parameter has no stored value. Lowering valueIndex cancels the
                        // increment that follows, so the next parameter reads the same stored
                        // slot. For Move(Vector2, Action, float) with stored {"1,2","3"}, slots 0
                        // and 1 go to the first and third parameters. Only the last Action
                        // position is kept.
                        int taskIndex = -1;
                        
                        int valueIndex = 0;

                        for (int j = 0; j < parameters.Length; j++)
                        {
                            var pInfo = parameters[j];

                            object param = null;

                            if (pInfo.ParameterType == typeof (Action))
                            {
                                taskIndex = j;
                                valueIndex--;
                            }
                            else
                            {
                                var paramvalue = scriptAction.Parameters[valueIndex];

                                if (pInfo.ParameterType == typeof (Vector2))
                                {
                                    param = ScriptingUtil.StringToVector2(paramvalue.ToString());
                                }
                                else if (pInfo.ParameterType == typeof (Point))
                                {
                                    param = ScriptingUtil.StringToPoint(paramvalue.ToString());
                                }
                                else if (pInfo.ParameterType == typeof (Rectangle))
                                {
                                    param = ScriptingUtil.StringToRectangle(paramvalue.ToString());
                                }
                                else if (pInfo.ParameterType == typeof (string))
                                {
                                    param = paramvalue.ToString();
                                }
                                else if (pInfo.ParameterType == typeof (bool))
                                {
                                    var sVal = paramvalue.ToString();
                                    // Only "1", "true" and "True" count as true, so "TRUE" or
                                    // "yes" become false.
                                    if (sVal == "1" || sVal == "true" || sVal == "True")
                                    {
                                        param = true;
                                    }
                                    else
                                    {
                                        param = false;
                                    }
                                }
                                else
                                {
                                    var tc = TypeDescriptor.GetConverter(pInfo.ParameterType);

                                    param = tc.ConvertFrom(paramvalue.ToString());
                                }
                            }
                            pNew[j] = param;
                            valueIndex++;
                        }

                        // The called method receives a callback that ends the task. The step stays
                        // running until the method invokes it. The task holds this same array, so
                        // filling the callback slot after construction still reaches it.
                        if (taskIndex > -1)
                        {
                            var task = new ScriptTaskCallBack(scriptDelegate, pNew);
                            pNew[taskIndex] = new Action(() => task.IsRunning = false);
                            currentSeries.Scripts.Add(task);

                        }
                        else
                        {
                            // With no callback parameter, the delegate is invoked on every update
                            // until it returns true, or just once if it does not return a bool.
                            var task = new ScriptTask(scriptDelegate, pNew);
                            currentSeries.Scripts.Add(task);
                        }
                    }
                }
            }

            return currentSeries;
        }

        /// <summary>
        /// GetScriptSeries looks this name up on ScriptEngine but never calls the body, and
        /// substitutes a ScriptTimeout. DisableScript below is handled the same way with a
        /// disabling task.
        /// </summary>
        [ScriptMethod]
        public static void TimeOut(float elaspsed)
        {
        }

        [ScriptMethod]
        public static void DisableScript()
        {
        }

        /// <summary>
        /// Finished indices are removed from last to first so the earlier ones stay valid. For
        /// indices {1,3}, removing 1 first would shift 3 down to 2. Delayed actions tick after the
        /// series.
        /// </summary>
        public static void Update(float seconds)
        {
            _removeList.Clear();
            for (int i = 0; i < TasksRunning.Count; i++)
            {
                var t = TasksRunning[i];

                if (!t.Update(seconds))
                {
                    _removeList.Add(i);
                }
            }

            for (int i = _removeList.Count - 1; i >= 0; i--)
            {
                TasksRunning.RemoveAt(_removeList[i]);
            }



            DelayActionPool.Update(seconds);
        }

        /// <summary>
        /// Every running series is rewound to its first step and dropped from the running list.
        /// Enabled flags are kept.
        /// </summary>
        public static void StopScripts()
        {
            DelayActionPool.Reset();
            for (int i = 0; i < TasksRunning.Count; i++)
            {
                var t = TasksRunning[i];
                t.Reset();
            }
            TasksRunning.Clear();
        }
    }

    /// <summary>
    /// Runs its tasks one after another. CurrentTask points at the active task and LastTask makes
    /// Intialize run once per task per run. A task that reports itself async while still running is
    /// moved aside and updated in parallel while the series moves on. Update returns true while
    /// anything remains, so an empty series ends on its first call.
    /// </summary>
    public class ScriptSeries
    {
        public int CurrentTask;

        public bool IsRunning;

        public int LastTask = -1;

        public List<IScriptTask> Scripts = new List<IScriptTask>();

        public bool Enabled = true;

        readonly List<IScriptTask> _asyncScriptsRunning = new List<IScriptTask>();

        internal bool Update(float elaspedTime)
        {
            for (int i = 0; i < _asyncScriptsRunning.Count; i++)
            {
                var script = _asyncScriptsRunning[i];

                script.Update(elaspedTime);

                if (!script.IsRunning)
                {
                    // Stepping i back keeps the item that slides into this slot from being
                    // skipped.
                    _asyncScriptsRunning.RemoveAt(i);
                    i--;
                }
            }

            if (CurrentTask < Scripts.Count)
            {
                var script = Scripts[CurrentTask];

                // Intialize runs only on the first update of each task. Resetting LastTask to -1
                // makes the first task initialise again on the next run.
                if (CurrentTask != LastTask)
                {
                    script.Intialize();
                    LastTask = CurrentTask;
                }

                script.Update(elaspedTime);

                if (!script.IsRunning)
                {
                    // Only one sequential task can start per call, so the next task begins on the
                    // following Update.
                    CurrentTask++;
                }
                else if (script.IsAsync)
                {
                    CurrentTask++;
                    _asyncScriptsRunning.Add(script);
                }
                return true;
            }

            // The series ends only when no async task is still running. At that point it is
            // rewound so it can be started again.
            if (_asyncScriptsRunning.Count == 0)
            {
                IsRunning = false;
                CurrentTask = 0;
                LastTask = -1;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Async tasks are reset and dropped, and the series is rewound to its first step.
        /// </summary>
        internal void Reset()
        {
            IsRunning = false;
            CurrentTask = 0;
            LastTask = -1;

            for (int i = 0; i < _asyncScriptsRunning.Count; i++)
            {
                _asyncScriptsRunning[i].Reset();
            }

            _asyncScriptsRunning.Clear();
        }
    }

    /// <summary>
    /// Checks a bool method condition. The method is invoked with its pre-parsed arguments, and the
    /// sign from Comparer.Default.Compare is tested against the operator: 0 means equal, positive
    /// means the result is greater. For example, true compared with false gives a positive sign,
    /// which passes GreaterThan.
    /// </summary>
    public class ConditionMethod : IValidator
    {
        readonly Delegate _getMethod;

        readonly object[] _parmas;

        readonly object _returnValue;

        OperatorType _operatorType;

        public ConditionMethod(object[] parmas, Delegate getMethod, OperatorType opType, object rValue)
        {
            _parmas = parmas;
            _getMethod = getMethod;
            _returnValue = rValue;
            _operatorType = opType;
        }

        public bool Validate()
        {
            if (_getMethod != null)
            {
                var v = _getMethod.DynamicInvoke(_parmas);

                var result = Comparer.Default.Compare(v, _returnValue);

                switch (_operatorType)
                {
                    case OperatorType.Equals:
                        return result == 0;

                    case OperatorType.NotEquals:

                        return result != 0;

                    case OperatorType.GreaterThan:

                        return result > 0;

                    case OperatorType.LessThan:

                        return result < 0;

                    case OperatorType.EqualToGreaterThan:

                        return result >= 0;

                    case OperatorType.EqualToLessThan:

                        return result <= 0;

                    default:

                        throw new Exception("Unknown method return type");
                }
            }
            // A null delegate throws rather than counting as a pass or a fail.
            throw new Exception("Missing method?");
        }
    }

    /// <summary>
    /// Compares a parameterless getter's result against ComparisonValue with Equals. Only Equals
    /// and NotEquals can pass, and every other operator returns false.
    /// </summary>
    public class ConditionPointer<T> : IValidator
    {
        public OperatorType OperatorType;

        public T ComparisonValue;

        public Delegate GetMethod;

        public bool Validate()
        {
            if (GetMethod != null)
            {
                var result = (T) GetMethod.DynamicInvoke(null);

                switch (OperatorType)
                {
                    case OperatorType.Equals:
                        if (result.Equals(ComparisonValue))
                        {
                            return true;
                        }
                        break;

                    case OperatorType.NotEquals:
                        if (!result.Equals(ComparisonValue))
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Runs its action in Intialize and marks itself finished, so the series moves past it within
    /// the same Update call.
    /// </summary>
    public class ScriptActionTask : IScriptTask
    {
        private Action _task;

        public ScriptActionTask(Action task)
        {
            _task = task;
        }

        public bool IsRunning { get; set; }

        public bool IsAsync { get { return false; } }

        public void Update(float seconds)
        {
        }

        public void Intialize()
        {
            if (_task != null)
            {
                _task();
            }

            IsRunning = false; // mark as not running
        }

        public void Reset()
        {
            IsRunning = false;
        }
    }

    public class DelayedAction
    {
        public Action Action;

        /// <summary>
        /// Seconds left before Action fires, reduced by the pool's per-item tick.
        /// </summary>
        public float Time;
    }

    /// <summary>
    /// Waits for the called method to invoke its callback, since Update does nothing.
    /// </summary>
    public class ScriptTaskCallBack : IScriptTask
    {
        public object[] Params;

        public Delegate Task;

        public ScriptTaskCallBack(Delegate task, object[] param)
        {
            Task = task;
            Params = param;
        }

        public bool IsAsync { get; set; }

        public bool IsRunning { get; set; }

        public void Update(float elaspedTime)
        {
        }

        public void Intialize()
        {
            // IsRunning is set before the call so that a method calling back immediately clears
            // it, instead of having its clear overwritten afterwards.
            IsRunning = true;
            Task.DynamicInvoke(Params);
        }

        public void Reset()
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Polls its delegate on every Update. A bool return of true ends it, so a method returning
    /// false, false, then true runs for three updates. A non-bool return ends it after one call.
    /// </summary>
    public class ScriptTask : IScriptTask
    {
        public object[] Params;

        public Delegate Task;

        public ScriptTask(Delegate task, object[] param)
        {
            Task = task;
            Params = param;
        }

        public bool IsAsync { get; set; }

        public bool IsRunning { get; set; }

        public void Update(float elaspedTime)
        {
            var result = Task.DynamicInvoke(Params);

            if (result is bool)
            {
                IsRunning = !((bool)result);
            }
            else
            {
                IsRunning = false;
            }
        }

        public void Intialize()
        {
        }

        public void Reset()
        {
            IsRunning = false;
        }
    }
}
