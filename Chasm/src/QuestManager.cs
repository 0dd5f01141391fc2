/*
 * Tracks quest progress as named integer variables that are tested by conditions loaded from two
 * CSV databases. Init loads the variables, then the conditions that look them up, and builds one
 * active quest, "main", from its conditions. Events increment the variable of a quest's first
 * unmet condition, and Update moves quests whose conditions all pass to the completed lists.
 * QuestsSaveData snapshots variables and completed names and restores them lazily on the next
 * Update. Init must run before any other member.
 */
using System.Collections.Generic;
using System.Linq;
using welsalor.common.CSVProcessor;

namespace Chasm
{
    public class Dialogue
    {
        public string Speaker;
        public string QuestTask;
        public List<string> Lines;
    }

    public class QuestManager
    {
        public enum ConditionTest
        {
            EQUAL,
            NOT_EQUAL,
            LESS,
            LESS_EQUAL,
            GREATER,
            GREATER_EQUAL
        }

        /// <summary>
        /// A single named counter. Conditions share the same instance, so changing it affects every
        /// condition that tests it.
        /// </summary>
        public class TaskVariable
        {
            public string name;
            public int value;
        }

        public class TaskCondition
        {
            public string quest;
            public TaskVariable variable;
            public ConditionTest testCondition;
            public int value;

            /// <summary>
            /// Compares the shared variable's current value with the fixed threshold. The variable
            /// must be set; a condition whose CSV variable name matched nothing holds null here.
            /// </summary>
            public bool Test()
            {
                switch (testCondition)
                {
                    case ConditionTest.EQUAL:
                        return variable.value == value;
                    case ConditionTest.NOT_EQUAL:
                        return variable.value != value;
                    case ConditionTest.LESS:
                        return variable.value < value;
                    case ConditionTest.LESS_EQUAL:
                        return variable.value <= value;
                    case ConditionTest.GREATER:
                        return variable.value > value;
                    case ConditionTest.GREATER_EQUAL:
                        return variable.value >= value;
                }

                // This line is reached only for a value outside the enum.
                return false;
            }
        }

        public class Quest
        {
            public string Name;
            public List<TaskCondition> Tasks;

            public Quest()
            {
                Tasks = new List<TaskCondition>();
            }

            /// <summary>
            /// A quest passes only when all of its conditions pass, so a quest with no conditions
            /// counts as passed.
            /// </summary>
            public bool IsPassed
            {
                get
                {
                    bool all = true;
                    for(int i = 0; i < Tasks.Count; i++)
                        all &= Tasks[i].Test();
                    return all;
                }
            }

            /// <summary>
            /// Returns the variable name of the first failing condition in list order, which is CSV
            /// row order within the quest. Once all conditions pass, it returns an empty string.
            /// </summary>
            public string CurrentTask
            {
                get
                {
                    for (int i = 0; i < Tasks.Count; i++)
                    {
                        if (!Tasks[i].Test())
                            return Tasks[i].variable.name;
                    }
                    return string.Empty;
                }
            }

            /// <summary>
            /// Increments the first condition tied to that variable. Because variables are shared,
            /// this also changes the global value. An unknown name does nothing.
            /// </summary>
            public void IncrementTask(string task)
            {
                for(int i = 0; i < Tasks.Count; i++)
                {
                    if (Tasks[i].variable.name == task)
                    {
                        Tasks[i].variable.value++;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// A save snapshot whose methods read and write QuestManager's static lists directly.
        /// </summary>
        [System.Serializable]
        public class QuestsSaveData
        {
            /// <summary>
            /// InitSaveData and LoadSaveData set this flag so that UpdateIfNeeded applies the save
            /// at the next QuestManager.Update rather than at once.
            /// </summary>
            bool m_UpdateRequired;

            public string GetSaveName() { return "Achievements.bin"; }

            public List<SaveVar> m_SaveVars;
            public List<string> m_SaveCompleted;

            [System.Serializable]
            public struct SaveVar
            {
                public string name;
                public int value;
            }

            public QuestsSaveData()
            {
                m_SaveVars = new List<SaveVar>();
                m_SaveCompleted = new List<string>();
            }

            /// <summary>
            /// Copies the current variable values and completed quest names into the save lists,
            /// replacing what they held.
            /// </summary>
            public void UpdateSaveData()
            {
                m_SaveVars.Clear();
                m_SaveCompleted.Clear();

                foreach (TaskVariable v in m_Variables)
                {
                    SaveVar sv = new SaveVar();
                    sv.name = v.name;
                    sv.value = v.value;
                    m_SaveVars.Add(sv);
                }

                foreach (string c in m_CompletedQuests)
                {
                    m_SaveCompleted.Add(c);
                }
            }

            /// <summary>
            /// Empty save lists plus the flag mean the next update zeroes every variable and
            /// forgets all completed names.
            /// </summary>
            public void InitSaveData()
            {
                m_SaveVars.Clear();
                m_SaveCompleted.Clear();

                m_UpdateRequired = true;
            }

            public void LoadSaveData(QuestsSaveData loaded)
            {
                QuestsSaveData sd = loaded;
                // Takes the loaded lists themselves, not copies.
                m_SaveVars = sd.m_SaveVars;
                m_SaveCompleted = sd.m_SaveCompleted;

                m_UpdateRequired = true;
            }

            public void UpdateIfNeeded()
            {
                if (m_UpdateRequired)
                {
                    UpdateGameState();
                    m_UpdateRequired = false;
                }
            }

            /// <summary>
            /// Resets and then reapplies: zeroes all variables, sets each saved one by name
            /// (SetVariable skips unknown names), and restores completed names. ActiveQuests and
            /// CompletedQuests are left as they are.
            /// </summary>
            private void UpdateGameState()
            {
                m_CompletedQuests.Clear();

                foreach (TaskVariable v in m_Variables)
                {
                    v.value = 0;
                }

                foreach (SaveVar sv in m_SaveVars)
                {
                    SetVariable(sv.name, sv.value);
                }

                m_CompletedQuests.AddRange(m_SaveCompleted);
            }
        }

        private static List<string> currentTasks;
        public static List<Quest> ActiveQuests;
        private static List<Quest> CompletedQuests;
        private static List<TaskVariable> m_Variables;
        private static List<TaskCondition> m_Conditions;
        private static List<string> m_CompletedQuests;
        private static List<string> m_NotifyList;
        private static List<string> m_QuestNames;
        private static QuestsSaveData m_SaveData;

        public static void Init()
        {
            currentTasks = new List<string>();
            m_CompletedQuests = new List<string>();
            m_NotifyList = new List<string>();

            // Variables must load first because LoadConditions resolves each condition's variable
            // against them.
            LoadVariables();
            LoadConditions();

            CompletedQuests = new List<Quest>();
            ActiveQuests = new List<Quest>();

            // Only the "main" quest is built. Conditions for other quest names stay in
            // m_Conditions but belong to no active quest.
            Quest mainQuest = new Quest();
            mainQuest.Name = "main";
            ActiveQuests.Add(mainQuest);
            for (int i = 0; i < m_Conditions.Count; i++)
            {
                for (int j = 0; j < ActiveQuests.Count; j++)
                    if (m_Conditions[i].quest == ActiveQuests[j].Name)
                    {
                        ActiveQuests[j].Tasks.Add(m_Conditions[i]);
                    }
            }

            // A fresh save object has no pending update until InitSaveData or LoadSaveData flags
            // one.
            m_SaveData = new QuestsSaveData();
        }

        static void LoadVariables()
        {
            m_Variables = new List<TaskVariable>();
            CSVData data = GlobalShare.SharedContent.Load<CSVData>("Databases/quest_vars");
            for (int i = 0; i < data.values.Count; i++)
            {
                TaskVariable v = new TaskVariable();

                // Creates one variable per CSV row, named by its "variable" column and starting at
                // 0.
                v.name = data.GetData(i, "variable");
                v.value = 0;

                m_Variables.Add(v);
            }
        }

        
        static void LoadConditions()
        {
            m_Conditions = new List<TaskCondition>();
            m_QuestNames = new List<string>();
            CSVData data = GlobalShare.SharedContent.Load<CSVData>("Databases/quest_conditions");
            for (int i = 0; i < data.values.Count; i++)
            {
                TaskCondition c = new TaskCondition();

                c.quest = data.GetData(i, "quest");
                c.variable = FindVariable(data.GetData(i, "variable"));
                c.testCondition = ParseConditionTest(data.GetData(i, "condition"));
                // int.Parse throws a FormatException if the value column is not an integer.
                c.value = int.Parse(data.GetData(i, "value"));

                m_Conditions.Add(c);
                if (!m_QuestNames.Contains(c.quest))
                {
                    m_QuestNames.Add(c.quest);
                }
            }
            // OrderBy is stable, so conditions group by quest while keeping CSV row order inside
            // each quest; that order decides CurrentTask.
            m_Conditions = m_Conditions.OrderBy(c => c.quest).ToList();
        }

        static TaskVariable FindVariable(string name)
        {
            foreach (TaskVariable v in m_Variables)
            {
                if (v.name == name) return v;
            }
            return null;
        }

        static ConditionTest ParseConditionTest(string test)
        {
            if (test == "=") return ConditionTest.EQUAL;
            if (test == "!=") return ConditionTest.NOT_EQUAL;
            if (test == "<") return ConditionTest.LESS;
            if (test == "<=") return ConditionTest.LESS_EQUAL;
            if (test == ">") return ConditionTest.GREATER;
            if (test == ">=") return ConditionTest.GREATER_EQUAL;

            // Any unrecognised operator falls back to equality.
            return ConditionTest.EQUAL;
        }

        /// <summary>
        /// Sets the first variable with that name; an unknown name is ignored.
        /// </summary>
        public static void SetVariable(string name, int value)
        {
            foreach(TaskVariable v in m_Variables)
            {
                if (v.name == name)
                {
                    v.value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// An event counts only toward a quest whose current task is this variable, and only toward
        /// the first such quest. Example: with tasks rats &gt;= 3 then talk &gt;= 1, a talk event
        /// while rats is 1 does nothing.
        /// </summary>
        public static void EventHappened(string name)
        {
            for (int i = 0; i < ActiveQuests.Count; i++)
            {
                if (ActiveQuests[i].CurrentTask == name)
                {
                    ActiveQuests[i].IncrementTask(name);
                    break;
                }
            }
        }

        /// <summary>
        /// Names are applied in order, so a repeated name advances its task once per occurrence.
        /// </summary>
        public static void EventHappened(List<string> names)
        {
            foreach (string s in names)
            {
                EventHappened(s);
            }
        }

        /// <summary>
        /// Returns the same shared list on every call, refilled each time. A quest whose conditions
        /// all pass contributes an empty string until Update removes it.
        /// </summary>
        public static List<string> GetCurrentTasks()
        {
            currentTasks.Clear();
            for(int i = 0; i < ActiveQuests.Count; i++)
            {
                currentTasks.Add(ActiveQuests[i].CurrentTask);
            }
            return currentTasks;
        }

        public static void Update()
        {
            // Pending save data is applied first, so quests are judged on the restored values.
            m_SaveData.UpdateIfNeeded();

            // Walks backwards so that RemoveAt does not skip the quest after a removed one.
            for (int i = ActiveQuests.Count - 1; i > -1; i--)
            {
                if (ActiveQuests[i].IsPassed)
                {
                    CompletedQuests.Add(ActiveQuests[i]);
                    m_CompletedQuests.Add(ActiveQuests[i].Name);
                    ActiveQuests.RemoveAt(i);
                }
            }
        }

        public static List<string> GetAchievementNames()
        {
            // Returns every distinct quest name found in the conditions CSV, as the internal list
            // itself.
            return m_QuestNames;
        }

        public static bool IsQuestComplete(string name)
        {
            return m_CompletedQuests.Contains(name);
        }
    }
}
