/*
 * A Text subclass that counts its displayed number up or down to a new value over about
 * maxSeconds. SetValue starts two things at once: a coroutine that, after an optional delay, steps
 * the integer shown each frame, and a scale tween whose completion writes the exact target string
 * with DOText.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{


    public class ScrollerNumberText : Text
    {
        float minStep = 1;

        public float maxSeconds = 0.8f;

        public void SetValue(string targetNumText, float time = 0)
        {
            // Tweening the scale to one acts as a maxSeconds timer when the scale is already one;
            // it starts immediately, independent of time.
            this.transform.DOScale(Vector3.one, maxSeconds).OnComplete(() => { GetComponent<Text>().DOText(targetNumText, 0.1f); });
            StartCoroutine(ScrollerToNumber(targetNumText, time));

        }

        IEnumerator ScrollerToNumber(string targetNumText, float time = 0)
        {

            yield return new WaitForSeconds(time);

            double targetNum;
            if (double.TryParse(targetNumText, out targetNum))
            {
                double sourceNum;
                if (double.TryParse(text, out sourceNum))
                {
                    // Speed is set so the count covers the gap in about maxSeconds: from 100 to
                    // 500 with 0.8 s gives 500 per second. The loop runs while speed and the
                    // remaining distance share a sign, so equal values skip it entirely.
                    double speed = (targetNum - sourceNum) / maxSeconds;
                    double currentNum = sourceNum;
                    while (speed * (targetNum - currentNum) > 0)
                    {
                        currentNum += (speed * Time.deltaTime);
                        text = ((int)currentNum).ToString();
                        yield return new WaitForEndOfFrame();
                    }
                    // The final text is the parsed number in its default format, so an input such
                    // as 007 ends as 7.
                    text = targetNum.ToString();

                    yield return null;
                }
                else
                {
                    text = targetNumText;
                    yield return null;
                }
            }
            else
            {
                Debug.LogWarning("警告，该类不应该用来显示非数字的内容！！");
                text = targetNumText;
                yield return null;
            }
        }
    }
}
