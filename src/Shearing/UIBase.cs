/*
 * Base class for a tree of UI nodes, each wrapping a root Transform and driven by explicit calls
 * instead of by Unity. Initial and Update walk the tree parent first and call the OnInitial and
 * OnUpdate hooks; Update skips an inactive node and everything below it. Display and Hide animate
 * the root's scale with DOTween and set IsActive, and Hide deactivates the GameObject only once
 * its shrink finishes. Release tears the tree down children first, then calls OnDestroy and
 * destroys the root GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using DG;
using DG.Tweening;
namespace Shearing
{
    /// <summary>
    /// UI界面的基础类,里面包含了对动态对象的基础操作,一般情况下一个界面派生于一个基类.
    /// </summary>
    public class UIBase
    {
        /// <summary>
        /// 保存UI界面中的GameObject.(GO = gameobject)
        /// </summary>
        protected Transform _root;
        /// <summary>
        /// 父对象.
        /// </summary>
       private UIBase parent;
        /// <summary>
        /// OnDestroy事件中进行对象的卸载(释放对象的引用),注意如果是通过addChild加入childUIList,则不需要显示释放.
        /// </summary>
        private List<UIBase> childUIList;

        /// <summary>
        /// Starts as true, so a new node updates even before Display has ever been called.
        /// </summary>
        private bool isActive = true;
        //正在运行的隐藏动画,重新显示或卸载时停掉
        private Tweener hideTween;
        /// <summary>
        /// _root is protected and has no setter, so only derived classes can assign it.
        /// </summary>
        public UIBase()  { }
        //对应的组件UI对象为GO对象
        public Transform Root
        {
            get { return _root; }
        }
        //当前界面是否已经激活，如果为false则OnUpdate将不会被调用
        public bool IsActive
        {
            get { return isActive; }
            protected set { isActive = value; }
        }

        public List<UIBase> ChildUIList
        {
            get { return childUIList; }
        }

        //添加子对象,不允许添加已添加过的子对象
        protected void AddChild(UIBase child)
        {
            if (childUIList == null)
            {
                childUIList = new List<UIBase>();
            }
            // A child that is already in the list is ignored, so adding it twice neither
            // duplicates it nor resets its parent.
            if (!childUIList.Contains(child))
            {
                child.parent = this;
                childUIList.Add(child);
            }
        }
        //删除所有的子对象
        protected void RemoveAllChild()
        {
            if (childUIList != null)
            {
                // Only the list is cleared; the removed children keep their parent reference and
                // their GameObjects.
                childUIList.Clear();
            }
        }
        /// <summary>
        /// 从自身及childUIList中查找指定类型的对象.
        /// </summary>
        /// <typeparam name="T">UIBase的子类.</typeparam>
        /// <returns>返回查找的T类型对象，如果不存在则返回null.</returns>
        public T FindChild<T>() where T : UIBase
        {
            // The comparison uses the exact runtime type, so a subclass of T does not match.
            if (this.GetType() == typeof(T))
            {
                //如果为本身类型
                return this as T;
            }
            if (childUIList == null)
            {
                return null;
            }
            // Only direct children are searched here, whereas FindChildren recurses through the
            // whole tree.
            for (int i = 0; i < childUIList.Count; i++)
            {
                if (childUIList[i].GetType() == typeof(T))
                {
                    return childUIList[i] as T;
                }
            }
            return null;
        }
        /// <summary>
        /// 获取指定类型的数组
        /// </summary>
        /// <typeparam name="T">指定类型</typeparam>
        /// <returns>指定类型数组</returns>
        public List<T> FindChildren<T>() where T : UIBase
        {
            // Collects this node and the matches from every descendant, depth first.
            List<T> items = new List<T>();
            if (this.GetType() == typeof(T))
                items.Add(this as T);
            if (childUIList != null && childUIList.Count > 0)
            {
                for (int i = 0; i < childUIList.Count; i++)
                {
                    List<T> found = childUIList[i].FindChildren<T>();
                    if (found != null && found.Count > 0)
                    {
                        items.AddRange(found);
                    }
                }
            }
            // Callers get null, not an empty list, when nothing matches.
            if (items.Count == 0) return null;
            return items;
        }
        /// <summary>
        /// 得到父对象
        /// </summary>
        public UIBase GetParent()
        {
            return parent;
        }
        /// <summary>
        /// 界面初始化，同时初始化所有子对象.
        /// </summary>
        public void Initial()
        {
            // The node's own hook runs before any child's, so children can rely on state their
            // parent set up.
            OnInitial();
            if (childUIList != null && childUIList.Count > 0)
            {
                for (int i = 0; i < childUIList.Count; i++)
                {
                    childUIList[i].Initial();
                }
            }

        }
        /// <summary>
        /// 刷新调用，激活时调用OnUpdate并刷新所有子对象
        /// </summary>
        public void Update()
        {
            // An inactive node stops the walk, so none of its children update either, even active
            // ones.
            if (!isActive)
            {
                return;
            }
            OnUpdate();
            if (childUIList != null && childUIList.Count > 0)
            {
                for (int i = 0; i < childUIList.Count; i++)
                {
                    childUIList[i].Update();
                }
            }
        }
        /// <summary>
        /// Unity使能.
        /// </summary>
        public virtual void Display()
        {
            IsActive = true;
            // The show animation runs only when the root is hidden or still shrinking; a visible
            // root with no pending hide is left as it is.
            if (_root != null && (!_root.gameObject.activeSelf || hideTween != null))
            {
                hideTween.Kill();
                hideTween = null;
                _root.gameObject.SetActive(true);
                // After the pending hide is killed, the scale restarts from zero and the tween
                // grows it to full size over 0.5 seconds.
                _root.gameObject.transform.localScale = Vector3.zero;
                _root.gameObject.transform.DOScale(1,0.5f);
            }
        }
        /// <summary>
        /// Unity去使能.
        /// </summary>
        public virtual void Hide()
        {
            // IsActive is cleared at once, so updates stop while the shrink animation is still
            // playing.
            IsActive = false;
            if (_root != null && _root.gameObject.activeSelf)
            {
                // The scale starts from one so that every hide shrinks from full size, even if a
                // show tween was partway through.
                _root.gameObject.transform.localScale=Vector3.one;
                hideTween.Kill();
                // The GameObject is deactivated only in the completion callback, after the
                // 0.5-second shrink.
                hideTween = _root.gameObject.transform.DOScale(0,0.5f).OnComplete(()=> {
                    hideTween = null;
                    _root.gameObject.SetActive(false);
                });
            }
        }
        /// <summary>
        /// 界面卸载（释放这个对象的引用），将根对象从GameObject对象中移除.
        /// </summary>
        public void Release()
        {
            // Children are released before this node's OnDestroy, so the hook runs after all child
            // roots have been destroyed.
            if (childUIList != null && childUIList.Count > 0)
            {
                for (int i = 0; i < childUIList.Count; i++)
                {
                    childUIList[i].Release();
                }
                childUIList.Clear();
            }
            OnDestroy();
            // The running hide tween is stopped so that its completion callback cannot touch a
            // root that is about to be destroyed.
            hideTween.Kill();
            hideTween = null;
            if (_root != null)
            {
                GameObject.Destroy(_root.gameObject);
            }
            _root = null;
            isActive = false;
        }
        /// <summary>
        /// 界面初始化重写函数.
        /// </summary>
        protected virtual void OnInitial()
        {

        }
        /// <summary>
        /// 刷新界面重写函数.
        /// </summary>
        protected virtual void OnUpdate()
        {

        }
        /// <summary>
        /// 卸载界面重写函数.
        /// </summary>
        protected virtual void OnDestroy()
        {

        }
    }
}
