/*
 * Makes a ScrollRect act as a horizontal pager that snaps to whole pages when a drag ends.
 * InitialPageView sets the page count and callback before any dragging. Pages are numbered from 1,
 * and page n sits at normalized position (n - 1) / (maxPage - 1). On each drag end the content
 * tweens to the current, next or previous page. The callback fires only after the tween finishes
 * on a different page.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Shearing
{
    public class HorizontalPageView : ScrollRect
    {
        /// <summary>
        /// 翻页系数
        /// </summary>
        const float turnPageFactor = 0.25f;
        /// <summary>
        /// 翻页时间
        /// </summary>
        const float turnPageSeconds = 0.3f;

        /// <summary>
        /// 每一页的位置
        /// </summary>
        float turnPagePos;
        /// <summary>
        /// 最大的页码
        /// </summary>
        int maxPage = 1;
        /// <summary>
        /// 当前页
        /// </summary>
        public int currentPage;

        /// <summary>
        /// 页码改变时的回调函数，参数为现在的页码
        /// </summary>
        Action<int> onPageChanged;


        public void InitialPageView(Action<int> onPageChanged, int maxPage)
        {
            this.maxPage = maxPage;
            // Only resets the counter; the scroll position is not moved here.
            this.currentPage = 1;
            // The normalized distance between neighbouring pages: maxPage 5 gives 0.25, and a
            // single page gives 0, where no turning happens.
            this.turnPagePos = maxPage == 1 ? 0 : 1.0f / (maxPage - 1);
            this.onPageChanged = onPageChanged;
        }


        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            if (maxPage == 1)//如果只有一页的话，就不需要翻页
            {
                return;
            }

            float nowPagePos = (float)(currentPage - 1) / (maxPage - 1);//当前页的的位置
            float targetPos = nowPagePos;

            int nextPage = currentPage;
            // A turn needs a drag past a quarter of the gap between pages. With 5 pages, on page 2
            // at 0.25, ending at 0.32 passes 0.25 + 0.0625 and moves to page 3 at 0.5, while
            // ending at 0.30 snaps back to 0.25. Only one page is turned per drag, however far it
            // went.
            if (currentPage < maxPage && horizontalNormalizedPosition - nowPagePos > turnPageFactor * turnPagePos)//向前翻页
            {
                nextPage += 1;
                targetPos = nowPagePos + turnPagePos;
                if (targetPos > 1)
                {
                    targetPos = 1;
                }
            }
            else if (currentPage > 1 && nowPagePos - horizontalNormalizedPosition > turnPageFactor * turnPagePos)//向后翻页
            {
                nextPage -= 1;
                targetPos = nowPagePos - turnPagePos;
                if (targetPos < 0)
                {
                    targetPos = 0;
                }
            }

            this.DOHorizontalNormalizedPos(targetPos, turnPageSeconds).SetEase(Ease.OutCubic).OnComplete(() =>
            {
                if (nextPage != currentPage)
                {
                    currentPage = nextPage;
                    onPageChanged(currentPage);
                }
            });
        }
    }
}
