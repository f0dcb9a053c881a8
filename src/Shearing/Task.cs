/*
 * Defines the fixed quest catalogue as twelve static Task instances. Each one is built by the
 * private constructor, which stores it in the shared id table that GetTaskInfo reads. Quests fall
 * into daily, intermediate, advanced and AR groups. Each has a reward Property, a difficulty level
 * and the progress target that the task UI compares against. The message texts wrap the target
 * number in a rich-text colour tag.
 */
using System.Collections.Generic;

namespace Shearing {
    /// <summary>
    /// Quest definition. Every constructed instance registers itself in taskDic under its id, so
    /// the static fields below form the lookup table.
    /// </summary>
    public class Task {

        public int id;
        public string name;
        public string taskMsg;//任务说明
        public TaskLv taskLv;
        public Property awardProp;
        /// <summary>
        /// This is the target that progress must reach. The task UI shows progress against it and
        /// divides by it, so it must not be zero.
        /// </summary>
        public int taskTotalValue;//可接受标值
        //int<id>, string<任务名>, string<任务完成度显示>, Property<奖励类>,  TaskLv<任务等级>, int<可接受任务总值>
        private Task(int id, string name, string taskMsg, Property awardProp, TaskLv taskLv, int taskTotalValue) {
            this.id = id;
            this.name = name;
            this.taskMsg = taskMsg;
            this.awardProp = awardProp;
            this.taskLv = taskLv;
            this.taskTotalValue = taskTotalValue;

            // A repeated id replaces the earlier entry instead of throwing, so the last instance
            // built with an id wins.
            if (taskDic.ContainsKey(id)) {
                taskDic[id] = this;
            }
            else {
                taskDic.Add(id, this);
            }
        }

        /// <summary>
        /// Returns null rather than throwing for an id not in the table.
        /// </summary>
        public static Task GetTaskInfo(int id) {
            if (taskDic.ContainsKey(id))
                return taskDic[id];

            return null;
        }

        /// <summary>
        /// Static initializers run in text order, so this table must stay above task1 to task12. If
        /// it were moved below them, it would still be null when their constructors register into
        /// it.
        /// </summary>
        public static Dictionary<int, Task> taskDic = new Dictionary<int, Task>();

        //每日任务类
        public static Task task1 = new Task(1, "牛刀小试", "成功捣乱他人牧场<color=#FFFF00FF>5</color>次",
            new Property(PropertyID.Wool, 1500), TaskLv.Easy, 5);
        public static Task task2 = new Task(2, "随手一炮", "攻击他人牧场<color=#FFFF00FF>3</color>次",
            new Property(PropertyID.Wool, 1500), TaskLv.Easy, 3);
        public static Task task3 = new Task(3, "变废为宝", "分解<color=#FFFF00FF>3</color>次道具",
            new Property(PropertyID.Debris_Pasture, 10), TaskLv.Easy, 3);
        public static Task task4 = new Task(4, "购物狂人", "从商城购买<color=#FFFF00FF>3</color>个道具",
            new Property(PropertyID.Wool, 1500), TaskLv.Easy, 3);
        public static Task task5 = new Task(5, "小赌怡情", "开启任意<color=#FFFF00FF>1</color>个宝箱",
            new Property(PropertyID.Debris_Personal, 10), TaskLv.Easy, 1);

        //中级挑战类
        public static Task task6 = new Task(6, "偷窃精英", "成功捣乱他人牧场<color=#FFFF00FF>15</color>次",
            new Property(PropertyID.RareBox, 1), TaskLv.Normal, 15);
        public static Task task7 = new Task(7, "暴力分子", "对敌方牧场造成<color=#FFFF00FF>2500</color>点伤害",
            new Property(PropertyID.Debris_Special, 10), TaskLv.Normal, 2500);
        public static Task task8 = new Task(8, "羊毛专家", "收取<color=#FFFF00FF>3000</color>羊毛",
            new Property(PropertyID.Wool, 5000), TaskLv.Normal, 3000);

        //高级挑战类
        public static Task task9 = new Task(9, "赶尽杀绝", "对他人牧场造成<color=#FFFF00FF>5000</color>点伤害",
            new Property(PropertyID.PerfectBox, 1), TaskLv.Hard, 5000);
        public static Task task10 = new Task(10, "出神入化", "捣乱获得的羊毛超过<color=#FFFF00FF>25000</color>",
            new Property(PropertyID.PerfectBox, 1), TaskLv.Hard, 25000);

        //AR任务
        public static Task task11 = new Task(11, "牧羊达人", "牧场内进行<color=#FFFF00FF>1</color>次AR喂食",
            new Property(PropertyID.Wool, 1500), TaskLv.Easy, 1);
        public static Task task12 = new Task(12, "牧羊专家", "牧场内进行<color=#FFFF00FF>3</color>次AR喂食",
            new Property(PropertyID.RareBox, 1), TaskLv.Normal, 3);
    }

}
