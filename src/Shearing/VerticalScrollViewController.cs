/*
 * Lays out copies of a template as a vertical list inside a ScrollRect's content, growing down
 * from the top or up from the bottom. Items sit by slot index, each slot being one item height
 * plus the spacing, after a padding. The content is grown to fit the highest placed slot and is
 * only shrunk when it is reset to its starting height. Hidden items wait in a queue and are reused
 * before new ones are created. Initial must run before items are added. When an auto-load callback
 * is set, pulling past the far end asks the caller to fill a batch of prepared items and report
 * how many it used.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Shearing
{
    public class VerticalScrollViewController : MonoBehaviour
    {
        /// <summary>
        /// How far the OnValueChanged checks require the content to be pulled beyond its end before
        /// a load is requested.
        /// </summary>
        private const int minLoadDistance = 200;
        /// <summary>
        /// Offset within which the content counts as resting at its start, so AddPrefabFront leaves
        /// its position alone.
        /// </summary>
        private const float restTolerance = 10;

        /// <summary>
        /// Shown items in display order; list index plus firstIndex is the slot passed to SetPos
        /// and ResetPos.
        /// </summary>
        private List<GameObject> activeObjs = new List<GameObject>();
        /// <summary>
        /// Items added at the back minus deletions; handed to the load callback as the starting
        /// index of a new batch.
        /// </summary>
        private int currentBackIndex;
        private int currentFrontIndex;

        private PrefabAlign defaultAlign = PrefabAlign.MIDDLE;
        /// <summary>
        /// Slot of the first item. Nothing here sets it to anything but 0, and AddPrefabFront
        /// refuses to run when it is not 0.
        /// </summary>
        private int firstIndex;
        /// <summary>
        /// Pool of hidden items that LoadPrefab draws from before instantiating.
        /// </summary>
        private Queue<GameObject> inActiveObjs = new Queue<GameObject>();

        /// <summary>
        /// Next free slot at the back. Every change to it matches a change to activeObjs, so it
        /// tracks the item count.
        /// </summary>
        private int lastIndex;
        private LoadDirection loadDirection;
        private float bottomPadding = 5;
        /// <summary>
        /// Content height captured on the first init; used as the reset size and in the load
        /// checks.
        /// </summary>
        private float contentHeight;
        private RectTransform contentRect;
        private float contentWidth;
        /// <summary>
        /// Items prepared per auto-load; SetAutoLoad replaces this default of 5 with its own
        /// default of 1.
        /// </summary>
        private int loadCount = 5;
        /// <summary>
        /// Set when a load fills fewer items than prepared; it stops further loads until
        /// RecycleAll.
        /// </summary>
        private bool loadFinished;
        /// <summary>
        /// Held from a load request until its callback runs, so repeated scroll events during a
        /// load do not start another one.
        /// </summary>
        private bool loadLock;
        /// <summary>
        /// Receives the starting index, the prepared items and a callback that takes the number
        /// filled, or -1 on failure.
        /// </summary>
        private Action<int, List<GameObject>, Action<int>> onLoadNewPrefabs;
        private float leftPadding = 5;
        private float prefabHeight;
        private float prefabWidth;
        private float rightPadding = 5;
        private float space;
        private ScrollRect scrollRect;
        private GameObject template;

        private float topPadding = 5;

        private void Awake()
        {
        }

        private void Update()
        {
            // init does real work only once, so this also hooks the scroll listener when Initial
            // is never called.
            init();
        }

        private void init()
        {
            // The null check means the ScrollRect, the content's starting size and the listener
            // are set up exactly once.
            if (scrollRect == null)
            {
                scrollRect = GetComponent<ScrollRect>();
                contentRect = scrollRect.content;
                contentHeight = scrollRect.content.rect.height;
                contentWidth = scrollRect.content.rect.width;
                scrollRect.onValueChanged.AddListener(OnValueChanged);
            }
        }

        /// <summary>
        /// Takes the item size from the template's rect. It pins the content to the top edge (DOWN)
        /// or the bottom edge (UP), stretched across the full width, so height changes grow away
        /// from that edge.
        /// </summary>
        public void Initial(GameObject template, int space, PrefabAlign defaultAlign, LoadDirection loadDirection)
        {
            init();
            this.template = template;
            this.space = space;
            this.defaultAlign = defaultAlign;
            this.loadDirection = loadDirection;
            if (loadDirection == LoadDirection.DOWN)
            {
                contentRect.pivot = new Vector2(0.5f, 1);
                contentRect.anchorMin = new Vector2(0, 1);
                contentRect.anchorMax = new Vector2(1, 1);
            }
            else
            {
                contentRect.pivot = new Vector2(0.5f, 0);
                contentRect.anchorMin = new Vector2(0, 0);
                contentRect.anchorMax = new Vector2(1, 0);
            }
            // Sets the height explicitly to the saved starting value under the new anchors.
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
            Rect templateRect = template.GetComponent<RectTransform>().rect;
            prefabHeight = templateRect.height;
            prefabWidth = templateRect.width;
        }

        /// <summary>
        /// Without this call the callback stays null and OnValueChanged returns at once.
        /// </summary>
        public void SetAutoLoad(Action<int, List<GameObject>, Action<int>> onLoadNewPrefab, int loadCount = 1)
        {
            this.loadCount = loadCount;
            onLoadNewPrefabs = onLoadNewPrefab;
        }

        /// <summary>
        /// Only items placed after this call use the new paddings; existing items keep their
        /// positions.
        /// </summary>
        public void SetPadding(float topPadding, float bottomPadding, float leftPadding, float rightPadding)
        {
            this.topPadding = topPadding;
            this.bottomPadding = bottomPadding;
            this.leftPadding = leftPadding;
            this.rightPadding = rightPadding;
        }

        /// <summary>
        /// Returns null before Initial has set a template. e.g. DOWN with height 100, space 10, top
        /// padding 5 and lastIndex 2 places the item at y = -(110*2 + 50 + 5) = -275.
        /// </summary>
        public GameObject AddPrefabBack(PrefabAlign align = PrefabAlign.INVALID)
        {
            if (template == null)
            {
                return null;
            }
            if (align == PrefabAlign.INVALID)
            {
                align = defaultAlign;
            }
            GameObject obj = LoadPrefab();
            SetPos(obj.GetComponent<RectTransform>(), lastIndex, align, loadDirection);
            activeObjs.Add(obj);
            lastIndex += 1;
            currentBackIndex += 1;
            return obj;
        }

        public GameObject AddPrefabFront(PrefabAlign align = PrefabAlign.INVALID)
        {
            if (template == null)
            {
                return null;
            }
            // Front insertion assumes the list starts at slot 0.
            if (firstIndex != 0)
            {
                Debug.LogError("暂时不做对象池，所以这个不应该出现，如果以后使用了对象池，则删除这个错误提示");
                return null;
            }
            if (align == PrefabAlign.INVALID)
            {
                align = defaultAlign;
            }
            GameObject obj = LoadPrefab();
            // Every existing item slides one slot further out over 0.35 s, making room at slot 0.
            for (int i = 0; i < activeObjs.Count; i++)
            {
                ResetPos(activeObjs[i].GetComponent<RectTransform>(), i + 1 + firstIndex, loadDirection, true, 0.35f);
            }
            SetPos(obj.GetComponent<RectTransform>(), firstIndex, align, loadDirection);
            // When the view is scrolled away from the start by more than restTolerance, the
            // content is moved by one slot so the visible items appear to stay put; at rest the
            // shift is shown.
            if (loadDirection == LoadDirection.UP && contentRect.anchoredPosition.y < -restTolerance)
            {
                contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, contentRect.anchoredPosition.y - prefabHeight - space);
            }
            else if (loadDirection == LoadDirection.DOWN && contentRect.anchoredPosition.y > restTolerance)
            {
                contentRect.anchoredPosition = new Vector2(contentRect.anchoredPosition.x, contentRect.anchoredPosition.y + prefabHeight + space);
            }
            activeObjs.Insert(0, obj);
            lastIndex += 1;
            currentFrontIndex += 1;
            // The new item grows from a tenth of its size to full size over 0.5 s.
            obj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            obj.transform.DOScale(1, 0.5f);
            return obj;
        }

        /// <summary>
        /// The index is into activeObjs. The item shrinks over 0.2 s and returns to the pool at
        /// full scale only afterwards, while the list, counters and positions change at once.
        /// </summary>
        public void DeletePrefabAtIndex(int index)
        {
            GameObject obj = activeObjs[index];

            Sequence mySequence = DOTween.Sequence();
            mySequence.Append(obj.transform.DOScale(0.1f, 0.2f));
            mySequence.onComplete = () =>
            {
                Recycle(obj);
                obj.transform.localScale = new Vector3(1, 1, 1);
            };

            activeObjs.RemoveAt(index);
            currentBackIndex -= 1;
            lastIndex -= 1;
            // Reset to the starting height; the tweens started below grow it back to fit when they
            // finish.
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
            for (int i = index; i < activeObjs.Count; i++)
            {
                ResetPos(activeObjs[i].GetComponent<RectTransform>(), i + firstIndex, loadDirection, true);
            }
            // Deleting the last item starts no tween, so the size is set here; e.g. 3 items,
            // height 100, space 10, paddings 5 gives 10 + 3*110 = 340.
            if (index == activeObjs.Count)
            {
                contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(contentRect.rect.height, topPadding + bottomPadding + activeObjs.Count * (space + prefabHeight)));
            }
        }

        public void RecycleAll()
        {
            foreach (GameObject curGo in activeObjs)
            {
                Recycle(curGo);
            }
            loadFinished = false;
            activeObjs.Clear();
            // Counters return to 0, so the next items start again at slot 0.
            firstIndex = lastIndex = currentBackIndex = currentFrontIndex = 0;
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight);
        }

        private void OnValueChanged(Vector2 normalizedPos)
        {
            if (onLoadNewPrefabs == null || loadLock || loadFinished)
            {
                return;
            }
            // Loads only at the far end: DOWN needs normalized y at or below 0, and UP needs it at
            // or above 1. e.g. DOWN with starting height 600, content height 1000 and anchored y
            // 600 gives 600 + 600 - 1000 = 200, which meets the distance.
            bool shouldLoad = (loadDirection == LoadDirection.DOWN && normalizedPos.y <= 0 && contentRect.anchoredPosition.y + contentHeight - contentRect.rect.height >= minLoadDistance)
                || (loadDirection == LoadDirection.UP && normalizedPos.y >= 1 && contentHeight - contentRect.anchoredPosition.y - contentRect.rect.height >= minLoadDistance);
            if (shouldLoad)
            {
                loadLock = true;
                // Items are prepared and shown before the callback, which fills them and reports
                // how many it used.
                List<GameObject> newObjs = LoadPrefabList(loadCount);
                onLoadNewPrefabs(currentBackIndex, newObjs, result =>
                {
                    // e.g. with loadCount 5 and a result of 3, three items go to the back in
                    // order, loading is marked finished, and the other two return to the pool.
                    if (result != -1 && result <= loadCount)
                    {
                        for (int i = 0; i < result; i++)
                        {
                            SetPos(newObjs[i].GetComponent<RectTransform>(), lastIndex, defaultAlign, loadDirection);
                            activeObjs.Add(newObjs[i]);
                            lastIndex += 1;
                            currentBackIndex += 1;
                        }
                        if (result < loadCount)
                        {
                            loadFinished = true;
                            Debug.Log("界面数据已经加载完成");
                            for (int i = result; i < loadCount; i++)
                            {
                                Recycle(newObjs[i]);
                            }
                        }
                    }
                    else
                    {
                        // On -1 or a count above loadCount, every prepared item goes back to the
                        // pool and loading stays enabled.
                        for (int i = 0; i < loadCount; i++)
                        {
                            Debug.Log("加载BBS信息失败，目前不做任何事情");
                            Recycle(newObjs[i]);
                        }
                    }
                    // Released on both paths, so a later scroll event can request another batch.
                    loadLock = false;
                });
            }
        }

        private GameObject LoadPrefab()
        {
            GameObject obj = null;
            // Takes the oldest pooled item first. It instantiates under the content when the pool
            // is empty or hands back a destroyed object, which Unity compares equal to null.
            if (inActiveObjs.Count > 0)
            {
                obj = inActiveObjs.Dequeue();
            }
            if (obj == null)
            {
                obj = Instantiate(template, contentRect);
            }
            obj.SetActive(true);
            return obj;
        }

        private List<GameObject> LoadPrefabList(int n)
        {
            if (n == 0)
            {
                return null;
            }
            List<GameObject> objList = new List<GameObject>();
            for (int i = 0; i < n; i++)
            {
                objList.Add(LoadPrefab());
            }
            return objList;
        }

        private void Recycle(GameObject obj)
        {
            obj.SetActive(false);
            inActiveObjs.Enqueue(obj);
        }

        /// <summary>
        /// Centres the item in its slot. UP counts slots up from the bottom padding and DOWN counts
        /// them down from the top padding.
        /// </summary>
        private void SetPos(RectTransform rectTransform, int index, PrefabAlign align, LoadDirection loadDirection)
        {
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            //align
            float yPos = 0;
            if (loadDirection == LoadDirection.UP)
            {
                rectTransform.anchorMin = new Vector2(0, 0);
                rectTransform.anchorMax = new Vector2(1, 0);

                yPos = (space + prefabHeight) * index + prefabHeight / 2 + bottomPadding;
            }
            else
            {
                rectTransform.anchorMin = new Vector2(0, 1);
                rectTransform.anchorMax = new Vector2(1, 1);

                yPos = -((space + prefabHeight) * index + prefabHeight / 2 + topPadding);
            }

            float xPos = 0;
            if (align == PrefabAlign.LEFT)
            {
                xPos = leftPadding + prefabWidth / 2;
            }
            else if (align == PrefabAlign.MIDDLE)
            {
                // Centre of the area between the paddings; e.g. width 720 with paddings of 5 gives
                // 5 + 710/2 = 360, which the shift below turns into 0.
                xPos = leftPadding + (contentWidth - leftPadding - rightPadding) / 2;
            }
            else
            {
                xPos = contentWidth - rightPadding - prefabWidth / 2;
            }

            // The anchors span the full width, so x is measured from their centre; this turns a
            // left-edge offset into a centre offset.
            xPos -= contentWidth / 2;

            rectTransform.anchoredPosition = new Vector2(xPos, yPos);
            // Grows the content enough to hold this slot but never shrinks it.
            contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(contentRect.rect.height, topPadding + bottomPadding + (index + 1) * (space + prefabHeight)));
        }

        /// <summary>
        /// Moves an existing item to a new slot's y and keeps its x. With animation, the content is
        /// resized only once the tween completes.
        /// </summary>
        private void ResetPos(RectTransform rectTransform, int index, LoadDirection loadDirection, bool withAnimation = false, float animationDuration = 0.5f)
        {
            rectTransform.pivot = new Vector2(0.5f, 0.5f);

            float yPos = 0;
            if (loadDirection == LoadDirection.UP)
            {
                rectTransform.anchorMin = new Vector2(0, 0);
                rectTransform.anchorMax = new Vector2(1, 0);

                yPos = (space + prefabHeight) * index + prefabHeight / 2 + bottomPadding;
            }
            else
            {
                rectTransform.anchorMin = new Vector2(0, 1);
                rectTransform.anchorMax = new Vector2(1, 1);

                yPos = -((space + prefabHeight) * index + prefabHeight / 2 + topPadding);
            }
            if (withAnimation)
            {
                rectTransform.DOAnchorPos(new Vector2(rectTransform.anchoredPosition.x, yPos), animationDuration).onComplete = () =>
                {
                    contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(contentRect.rect.height, topPadding + bottomPadding + (index + 1) * (space + prefabHeight)));
                };
            }
            else
            {
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, yPos);
                contentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(contentRect.rect.height, topPadding + bottomPadding + (index + 1) * (space + prefabHeight)));
            }
        }
    }
}
