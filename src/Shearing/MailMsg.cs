/*
 * Turns one raw mail record into display-ready values. The sent time is parsed and reformatted,
 * and the prop id is resolved once each for its image path and its type, so item views read plain
 * fields.
 */
using System;
namespace Shearing
{
    /// <summary>
    /// 邮件实体类
    /// </summary>
    public class MailMsg
    {
        public string enemyNickName;
        public string propImagePath;
        public int damageNum;
        public string time;
        public int operatorPastureId;
        public PropType type;
        public MailMsg(string enemyNickName, int propId, int damageNum, string time, int operatorPastureId)
        {
            // DateTime.Parse throws FormatException on text it cannot parse, so one bad time
            // aborts building the message.
            DateTime sentAt = DateTime.Parse(time);
            this.enemyNickName = enemyNickName;
            this.propImagePath = Property.GetConstProperty((PropertyID)propId).imgPath;
            this.damageNum = damageNum;
            // For example, a parsed 5 March 14:07 becomes "03月05日 14:07".
            this.time = sentAt.ToString("MM月dd日 HH:mm");
            this.operatorPastureId = operatorPastureId;
            this.type = Property.GetConstProperty((PropertyID)propId).propType;
        }
    }
}
