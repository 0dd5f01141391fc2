/*
 * Binds editor-defined scripts to live game objects and runs them. Objects are registered by
 * runtime type and integer ID through AddObject. Load then walks ScriptObjects and, for each
 * condition block of each trigger event, resolves types by name, builds condition validators and
 * action series, and subscribes a handler to the trigger object's event. Each series is stored
 * under a running ID in ScriptActions and ScriptElseActions. When the event fires, the handler
 * starts a series through PerformAction or PerformElseAction, which runs its first step at once
 * and queues it in TasksRunning if work remains. Update then advances queued series each frame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Discord.Scripting.Attributes;
using Discord.Scripting.Helper;
using Microsoft.Xna.Framework;

namespace Discord.Scripting
{
    /// <summary>
    ///   Provides methods to manage the native game scripting language
    /// </summary>
    [ScriptEntity(true)]
    public class ScriptEngine
    {
        private static readonly string Path = ScriptingUtil.GetLocalPath() + "/Content/databases/scriptdatabase.json";
        /// <summary>
        /// Registered objects, keyed first by exact runtime type and then by ID. AddObject without
        /// an ID files the object under -1, so only one such object fits per type.
        /// </summary>
        public static Dictionary<Type, Dictionary<int, object>> ScriptObjectsById = new Dictionary<Type, Dictionary<int, object>>();
        public static Dictionary<Type, Dictionary<object, ScriptTask>> TaskLookUp = new Dictionary<Type, Dictionary<object, ScriptTask>>();
        /// <summary>
        /// Series started by an event and not yet finished; Update steps each one per call and
        /// unlinks those that report done.
        /// </summary>
        private static readonly LinkedList<ScriptSeries> TasksRunning = new LinkedList<ScriptSeries>();
        /// <summary>
        /// Action series keyed by the ID Load gives each bound condition block. These same node
        /// objects are linked into TasksRunning while their series runs.
        /// </summary>
        public static Dictionary<int, LinkedListNode<ScriptSeries>> ScriptActions = new Dictionary<int, LinkedListNode<ScriptSeries>>();
        /// <summary>
        /// Else series, stored only for blocks with conditions and at least one else action, under
        /// the same ID as the block's action series.
        /// </summary>
        public static Dictionary<int, LinkedListNode<ScriptSeries>> ScriptElseActions = new Dictionary<int, LinkedListNode<ScriptSeries>>();
        /// <summary>
        /// Editor script definitions read by Load, which clears the list once it has bound them.
        /// </summary>
        public static List<ScriptEditor.ScriptObject> ScriptObjects = new List<ScriptEditor.ScriptObject>();

        ///<summary>
        ///   Resets all internal values and clear out last game.
        ///</summary>
        public static void Reset()
        {
            // Event handlers already added to objects by Load are not removed here; only the
            // engine's own tables and running list are emptied.
            ScriptObjectsById.Clear();
            TaskLookUp.Clear();
            TasksRunning.Clear();
            ScriptActions.Clear();
            ScriptElseActions.Clear();
        }

                /// <summary>
        ///   Adds an object to allow for scripting
        /// </summary>
        /// <param name = "o">
        ///   Object to add
        /// </param>
        public static void AddObject(object o)
        {
            // -1 is the ID used for objects added without one.
            AddObject(o, -1);
        }

        /// <summary>
        ///   Adds an object to allow for scripting with an ID number for given type.
        /// </summary>
        /// <param name = "o">
        ///   Objec to add
        /// </param>
        /// <param name = "index">
        ///   ID of object
        /// </param>
        public static void AddObject(object o, int index)
        {
            // Keyed by the runtime type, so Load finds the object only through its exact class
            // name, not a base class or interface.
            Type type = o.GetType();
            if (!ScriptObjectsById.ContainsKey(type))
            {
                ScriptObjectsById.Add(type, new Dictionary<int, object>());
            }

            // A second object with the same type and ID throws instead of replacing the first.
            if (ScriptObjectsById[type].ContainsKey(index))
            {
                throw new Exception("Index allready exists");
            }

            ScriptObjectsById[type].Add(index, o);
        }

        /// <summary>
        ///   Performs a single action series by index
        /// </summary>
        /// <param name = "a"></param>
        public static void PerformAction(int a)
        {
            // The indexer throws KeyNotFoundException for an ID that Load never assigned.
            LinkedListNode<ScriptSeries> task = ScriptActions[a];

            // A disabled series, or one already running, ignores the trigger. This check also
            // keeps its node from being added to TasksRunning a second time, which LinkedList
            // would reject.
            if (task.Value.Enabled && !task.Value.IsRunning)
            {
                task.Value.IsRunning = true;
                // The first step runs inside the event call itself. Update(0) returns true while
                // work remains, and only then is the series queued for later frames. An empty
                // series returns false at once and is never queued.
                if (task.Value.Update(0))
                {
                    TasksRunning.AddLast(task);
                }
            }
        }

        /// <summary>
        ///   Performs a else series by index
        /// </summary>
        /// <param name = "a"></param>
        public static void PerformElseAction(int a)
        {
            // Same flow as PerformAction, but over the else series stored under the same ID.
            LinkedListNode<ScriptSeries> task = ScriptElseActions[a];

            if (task.Value.Enabled && !task.Value.IsRunning)
            {
                task.Value.IsRunning = true;
                if (task.Value.Update(0))
                {
                    TasksRunning.AddLast(task);
                }
            }
        }

        /// <summary>
        ///   Loads given map to allow running scripts
        /// </summary>
        public static void PreLoad()
        {
            // Load reads whatever ScriptObjects holds when it is called, so definitions are added
            // to the list after this clear.
            ScriptObjects.Clear();
        }

        /// <summary>
        ///   Loads scripts to make them executable
        /// </summary>
        public static void Load()
        {
            // IDs count up across every condition block that is bound, so the same ID indexes
            // both ScriptActions and ScriptElseActions.
            int id = 0;
            foreach (ScriptEditor.ScriptObject scriptObject in ScriptObjects)
            {
                List<ScriptEditor.ScriptEvent> scriptEvents = scriptObject.Triggers;

                for (int i = 0; i < scriptEvents.Count; i++)
                {
                    ScriptEditor.ScriptEvent scriptEvent = scriptEvents[i];
                    // Triggers with no condition blocks bind nothing and use up no ID.
                    if (scriptEvent.Conditions.Count <= 0)
                    {
                        continue;
                    }

                    // Type names are tried as given, then with the assembly name Chasm appended.
                    // This lets an unqualified name from that assembly still resolve.
                    Type scriptObjectType = Type.GetType(scriptEvent.ObjectType);
                    if (scriptObjectType == null)
                    {
                        scriptObjectType = Type.GetType(scriptEvent.ObjectType + ", Chasm");
                    }

                    // A trigger whose type can't be resolved, or whose object wasn't registered
                    // under that ID, is skipped without error.
                    if (scriptObjectType == null || !ScriptObjectsById.ContainsKey(scriptObjectType) ||
                        !ScriptObjectsById[scriptObjectType].ContainsKey(scriptEvent.ObjectId))
                    {
                        continue;
                    }

                    object scriptTrigger = ScriptObjectsById[scriptObjectType][scriptEvent.ObjectId];
                    // The handlers added to this event below are Action delegates, so the event's
                    // delegate type has to be Action or AddEventHandler throws.
                    EventInfo eventInfo = scriptObjectType.GetEvent(scriptEvent.MethodName);

                    for (int index = 0; index < scriptEvent.Conditions.Count; index++)
                    {
                        ScriptEditor.ScriptConditions scriptConditions = scriptEvent.Conditions[index];

                        // Look for conditions.
                        List<IValidator> conditionDelgates = new List<IValidator>();
                        bool typeGone = false;
                        foreach (ScriptEditor.ConditionDefinition scriptCondtion in scriptConditions.Conditions)
                        {
                            Type conditionObjectType = Type.GetType(scriptCondtion.ObjectType);
                            if (conditionObjectType == null)
                            {
                                conditionObjectType = Type.GetType(scriptCondtion.ObjectType + ", Chasm");
                            }
                            typeGone |= conditionObjectType == null;

                            if (scriptCondtion.ConditionType == Attributes.ConditionType.Method)
                            {
                                if (conditionObjectType != null)
                                {
                                    // Unlike the trigger lookup, this indexer throws if the
                                    // condition's type or ID was never registered.
                                    object condtionTrigger = ScriptObjectsById[conditionObjectType][scriptCondtion.ObjectId];
                                    MethodInfo method = conditionObjectType.GetMethodInfoByName(scriptCondtion.Property);
                                    // Only methods returning bool are accepted as conditions.
                                    if (method.ReturnType != typeof (bool))
                                    {
                                        throw new Exception("Invalid Condition method , must return a boolean");
                                    }
                                    Type methodDelegate = method.GetDelgateType();
                                    // Binds the method to the registered instance, so each later
                                    // Validate call supplies only the arguments.
                                    var methodDelegateType =
                                        (Delegate) Delegate.CreateDelegate(methodDelegate, condtionTrigger, method);

                                    var paramaters = method.GetParameters();
                                    var paramSettings = new object[paramaters.Length];
                                    // Each stored parameter is converted from its text form to the
                                    // declared type. Vector2, Point and Rectangle use the
                                    // ScriptingUtil parsers; other types use their TypeConverter,
                                    // for example "5" becomes the int 5. There must be at least as
                                    // many stored values as declared parameters, or the indexing
                                    // throws.
                                    for (int j = 0; j < paramaters.Length; j++)
                                    {
										ParameterInfo param = paramaters[j];
										object paramValue = scriptCondtion.Parameters[j];
										object paramObj;

                                        if (param.ParameterType == typeof (Vector2))
                                        {
											paramObj = ScriptingUtil.StringToVector2(paramValue.ToString());
                                        }
                                        else if (param.ParameterType == typeof (Point))
                                        {
											paramObj = ScriptingUtil.StringToPoint(paramValue.ToString());
                                        }
                                        else if (param.ParameterType == typeof (Rectangle))
                                        {
											paramObj = ScriptingUtil.StringToRectangle(paramValue.ToString());
                                        }
                                        else
                                        {
											TypeConverter typeConverterObj = TypeDescriptor.GetConverter(param.ParameterType);
											paramObj = typeConverterObj.ConvertFrom(paramValue.ToString());
                                        }

                                        paramSettings[j] = paramObj;
                                    }
                                    // The operator text is mapped to an OperatorType, while the
                                    // expected value is passed on unconverted.
                                    OperatorType type = scriptCondtion.Operator.GetOperatorType();
                                    var validator = new ConditionMethod(paramSettings, methodDelegateType, type,
                                                                        scriptCondtion.Value);
                                    conditionDelgates.Add(validator);
                                }
                            }
                            else if (conditionObjectType != null)
                            {
                                object condtionTrigger = ScriptObjectsById[conditionObjectType][scriptCondtion.ObjectId];
                                PropertyInfo property = conditionObjectType.GetProperty(scriptCondtion.Property);
                                MethodInfo getMethod = property.GetGetMethod();
                                Type methodDelegate = getMethod.GetDelgateType();
                                var methodDelegateType =
                                    (Delegate) Delegate.CreateDelegate(methodDelegate, condtionTrigger, getMethod);

                                throw new Exception("not implemented");
                            }
                        }

                        // A block with a condition whose type is gone is skipped, as a trigger whose
                        // type is gone is, rather than run without that condition.
                        if (typeGone)
                        {
                            continue;
                        }

                        // Create tasks
                        LinkedListNode<ScriptSeries> series = GetScriptSeries(scriptConditions.Actions);

                        // Copied so that each handler captures this block's own ID. Capturing id
                        // directly would see its later, incremented value.
                        var index1 = id;
                        if (conditionDelgates.Count > 0)
                        {
                            // The else series is built for every block that has validators, but
                            // kept only when it has actions.
                            LinkedListNode<ScriptSeries> elseSeries = GetScriptSeries(scriptConditions.ElseActions);

                            Action callBackAction = null;

                            if (elseSeries.Value.Scripts.Count > 0)
                            {
                                ScriptElseActions.Add(id, elseSeries);
                                // Checks the validators in order and stops at the first false one,
                                // which runs the else series instead. When all pass, the action
                                // series runs.
                                callBackAction = () =>
                                {
                                    foreach (IValidator conditionDelgate in conditionDelgates)
                                    {
                                        if (!conditionDelgate.Validate())
                                        {
                                            PerformElseAction(index1);
                                            return;
                                        }
                                    }
                                    PerformAction(index1);
                                };
                            }
                            else
                            {
                                // No else series was stored under this ID, so a false condition
                                // normally just ends the call.
                                callBackAction = () =>
                                {
                                    foreach (IValidator conditionDelgate in conditionDelgates)
                                    {
                                        if (!conditionDelgate.Validate())
                                        {
                                            if (ScriptElseActions.ContainsKey(index1))
                                            {
                                                PerformElseAction(index1);
                                            }
                                            return;
                                        }
                                    }
                                    PerformAction(index1);
                                };
                            }

                            // Subscribes on the trigger object itself. The closure holds the
                            // validator list built for this block.
                            eventInfo.AddEventHandler(scriptTrigger, callBackAction);
                        }
                        else
                        {
                            // A block with no condition entries gets a handler that always runs
                            // its action series.
                            var action = new Action(() =>
                            {
                                PerformAction(index1);
                            });
                            eventInfo.AddEventHandler(scriptTrigger, action);
                        }

                        // Dictionary.Add throws on a duplicate ID. Because IDs restart at 0,
                        // running Load again without Reset clearing these dictionaries fails at
                        // the first block.
                        ScriptActions.Add(id, series);
                        id++;
                    }
                }
            }

            // The definitions are consumed here, so a second Load without refilling ScriptObjects
            // binds nothing.
            ScriptObjects.Clear();
        }

        /// <summary>
        /// Builds one series from action definitions. ScriptEngine's own TimeOut and DisableScript
        /// become built-in tasks. Any other method becomes a delegate, bound to the registered
        /// object or taken as a static method, and is wrapped as a ScriptTask. It is wrapped as a
        /// ScriptTaskCallBack instead when it takes an Action parameter to signal completion.
        /// Actions whose delegate can't be built are left out with a debugger log entry.
        /// </summary>
        private static LinkedListNode<ScriptSeries> GetScriptSeries(List<ScriptEditor.ScriptAction> actions)
        {
            Action callBackAction = null;
            // The node is created unlinked, so PerformAction can later add it to TasksRunning.
            var currentSeries = new LinkedListNode<ScriptSeries>(new ScriptSeries());
            for (int j = 0; j < actions.Count; j++)
            {
                ScriptEditor.ScriptAction scriptAction = actions[j];

                Type actionObjectType = Type.GetType(scriptAction.ObjectType);
                if (actionObjectType == null)
                {
                    actionObjectType = Type.GetType(scriptAction.ObjectType + ", Chasm");
                }

                // ScriptEngine's stub methods are never called; their names only select built-in
                // tasks.
                if (actionObjectType == typeof (ScriptEngine))
                {
                    MethodInfo method = actionObjectType.GetMethodInfoByName(scriptAction.MethodName);
                    var paramaters = method.GetParameters();

                    // Any other ScriptEngine method name adds nothing to the series.
                    switch (scriptAction.MethodName)
                    {
                        case "TimeOut":
                            {
                                ParameterInfo param = paramaters[0];
                                object paramValue = scriptAction.Parameters[0];
                                object paramObj;

                                if (param.ParameterType == typeof (Vector2))
                                {
									paramObj = ScriptingUtil.StringToVector2(paramValue.ToString());
                                }
                                else if (param.ParameterType == typeof (Point))
                                {
									paramObj = ScriptingUtil.StringToPoint(paramValue.ToString());
                                }
                                else if (param.ParameterType == typeof (Rectangle))
                                {
									paramObj = ScriptingUtil.StringToRectangle(paramValue.ToString());
                                }
                                else
                                {
									TypeConverter typeConverterObj = TypeDescriptor.GetConverter(param.ParameterType);
									paramObj = typeConverterObj.ConvertFrom(paramValue.ToString());
                                }

                                if (paramObj == null)
                                {
                                    // A null converted value makes this continue the action loop,
                                    // so the action is skipped.
                                    continue;
                                }
                                // The unboxing cast needs a boxed float, which the float parameter
                                // declared on TimeOut gives the converter.
                                var time = (float) paramObj;
                                var callBack = new ScriptTimeout(time);
                                currentSeries.Value.Scripts.Add(new LinkedListNode<IScriptTask>(callBack));
                                break;
                            }
                        case "DisableScript":
                            {
                                // One closure per series is shared by every DisableScript in it.
                                // It captures currentSeries, so running the task disables this
                                // series and later PerformAction calls ignore it.
                                if (callBackAction == null)
                                {
                                    callBackAction = () => { currentSeries.Value.Enabled = false; };
                                }
                                var task = new ScriptActionTask(callBackAction);
                                currentSeries.Value.Scripts.Add(new LinkedListNode<IScriptTask>(task));
                                break;
                            }
                    }
                }
                else
                {
                    MethodInfo method = actionObjectType != null ? actionObjectType.GetMethodInfoByName(scriptAction.MethodName) : null;
                    Type methodDelegate = actionObjectType != null ? method.GetDelgateType() : null;

                    Delegate methodDelegateType = null;

                    object invokeType = null;
                    // Binds to the object of this type registered under the action's ID. Once the
                    // type is registered, a missing ID makes the indexer throw.
                    if (actionObjectType != null && ScriptObjectsById.ContainsKey(actionObjectType))
                    {
                        invokeType = ScriptObjectsById[actionObjectType][scriptAction.ObjectId];
                        methodDelegateType =
                            (Delegate) Delegate.CreateDelegate(methodDelegate, invokeType, method);
                    }

                    if (invokeType == null)
                    {
                        // With no registered object, only a static method can be bound; otherwise
                        // the action is logged and dropped.
                        if (actionObjectType != null && method.IsStatic)
                        {
                            methodDelegateType = (Delegate) Delegate.CreateDelegate(methodDelegate, method);
                        }
                        else if (actionObjectType != null)
                        {
                            Debugger.Log(1, "ScriptEngine", "MissingType: " + actionObjectType);
                        }
                        else
                        {
                            Debugger.Log(1, "ScriptEngine", "MissingType: ");
                        }
                    }
                    if (methodDelegateType != null)
                    {
                        var paramaters = method.GetParameters();
                        var paramSettings = new object[paramaters.Length];
                        // index remembers where the Action completion parameter sits.
                        // paramValueIndex walks the stored values separately, because that
                        // parameter has no stored value. For example, a method (int, Action,
                        // string) with stored ["3","x"] gets 3 in slot 0, the callback in slot 1
                        // and "x" in slot 2.
                        int index = -1;
                        int paramValueIndex = 0;
                        for (int i = 0; i < paramaters.Length; i++)
                        {
                            ParameterInfo param = paramaters[i];
                            object paramObj = null;
                            if (param.ParameterType == typeof (Action))
                            {
                                index = i;
                                continue;
                            }

                            object paramValueObj = scriptAction.Parameters[paramValueIndex];
                            if (param.ParameterType == typeof (Vector2))
                            {
								paramObj = ScriptingUtil.StringToVector2(paramValueObj.ToString());
                            }
                            else if (param.ParameterType == typeof (Point))
                            {
								paramObj = ScriptingUtil.StringToPoint(paramValueObj.ToString());
                            }
                            else if (param.ParameterType == typeof (Rectangle))
                            {
								paramObj = ScriptingUtil.StringToRectangle(paramValueObj.ToString());
                            }
                            else if (param.ParameterType == typeof (string))
                            {
                                paramObj = paramValueObj.ToString();
                            }
                            else if (param.ParameterType == typeof (Boolean))
                            {
                                // Only "1", "true" and "True" count as true; any other text, such
                                // as "TRUE" or "yes", becomes false.
                                string tmpText = paramValueObj.ToString();
                                switch (tmpText)
                                {
                                    case "1":
                                        paramObj = true;
                                        break;
                                    case "true":
                                        paramObj = true;
                                        break;
                                    case "True":
                                        paramObj = true;
                                        break;
                                    default:
                                        paramObj = false;
                                        break;
                                }
                            }
                            else
                            {
								TypeConverter typeConverterObj = TypeDescriptor.GetConverter(param.ParameterType);
								paramObj = typeConverterObj.ConvertFrom(paramValueObj.ToString());
                            }

                            paramSettings[i] = paramObj;
                            paramValueIndex++;
                        }

                        if (index > -1)
                        {
                            // The task stores this same array, so the callback placed in it
                            // reaches the method. When the method invokes the callback, the task's
                            // IsRunning goes false and the series can move on.
                            var scriptCallBack = new ScriptTaskCallBack(methodDelegateType, paramSettings);
                            paramSettings[index] = new Action(() => { scriptCallBack.IsRunning = false; });
                            currentSeries.Value.Scripts.Add(new LinkedListNode<IScriptTask>(scriptCallBack));
                        }
                        else
                        {
                            // A plain ScriptTask finishes when its method returns anything but
                            // false. A false result keeps it running, and it is called again on
                            // the next update.
                            var script = new ScriptTask(methodDelegateType, paramSettings);
                            currentSeries.Value.Scripts.Add(new LinkedListNode<IScriptTask>(script));
                        }
                    }

                }
            }
            return currentSeries;
        }

        /// <summary>
        ///   Used time to fire methods that take longer then a frame.
        /// </summary>
        /// <param name = "elaspsed">
        ///   Time to wait before firing next one.
        /// </param>
        [ScriptMethod]
        public static void TimeOut(float elaspsed)
        {
            // Stub for engine to know how long to preform next actions.
        }

        /// <summary>
        /// Disables the current script doe future use.
        /// </summary>
        [ScriptMethod]
        public static void DisableScript()
        {
        }

        /// <summary>
        ///   Updates logic
        /// </summary>
        /// <param name = "seconds"></param>
        public static void Update(float seconds)
        {
            // Steps each running series once per call. ScriptSeries.Update has already cleared
            // IsRunning on a series that reports done, so its event can start it again.
            for (LinkedListNode<ScriptSeries> task = TasksRunning.First; task != null; task = task.Next)
            {
                ScriptSeries scriptList = task.Value;
                bool done = scriptList.Update(seconds);
                if (!done)
                {
                    LinkedListNode<ScriptSeries> oldTask = task.Previous;
                    TasksRunning.Remove(task);
                    task = oldTask;
                    if (task == null)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Resets each running series, including its pending async tasks, and empties TasksRunning.
        /// The task a series was on is not itself reset here.
        /// </summary>
        public static void StopScripts()
        {
            // Keeps removing the head node until no series is left running.
            for (LinkedListNode<ScriptSeries> task = TasksRunning.First; task != null; task = TasksRunning.First)
            {
                ScriptSeries scriptList = task.Value;
                scriptList.Reset();
                LinkedListNode<ScriptSeries> oldTask = task.Previous;
                TasksRunning.Remove(task);
                task = oldTask;
                if (task == null)
                {
                    continue;
                }
            }
        }
    }
}
