/*
 * Runs a seven-page introduction whose pages sit side by side under Bg, 1280 units apart. Show
 * resets to the first page and slides Bg in from the right, and the next and previous buttons on
 * the pages shift Bg by one page width. The skip and final close buttons slide Bg one more page
 * left, hide the guide and, for a beginner, hand over to UI_BeginnerGuide.MoveMask.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Shearing;

public class UI_NoviceGuide : UIBase
{
    #region UI
    private GameObject bgGo;
    /// <summary>
    /// Upper bound for the page index in NextPage.
    /// </summary>
    private static int totalPage = 7;
    private int curIndex;
    private Button btn_pass;

    private Button btn_close;
    #endregion

    protected override void OnInitial()
    {
        if (_root == null)
        {
            _root = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/UI_MapScene/UI_NoviceGuide").transform, UITool.CanvasGo.transform);
        }
        _root.gameObject.SetActive(false);
        bgGo = _root.Find("Bg").gameObject;
        btn_pass = _root.Find("Btn_pass").GetComponent<Button>();
        // Only the seventh page has a close button, and it shares OnCloseBtnClick with the skip
        // button.
        btn_close = _root.Find("Bg/7/Btn_close").GetComponent<Button>();

        // Pages 1 to 6 get a next button and pages 2 to 7 a previous button, so the first page has
        // no previous and the last has no next.
        _root.Find("Bg/1/next").GetComponent<Button>().onClick.AddListener(NextPage);
        _root.Find("Bg/2/next").GetComponent<Button>().onClick.AddListener(NextPage);
        _root.Find("Bg/3/next").GetComponent<Button>().onClick.AddListener(NextPage);
        _root.Find("Bg/4/next").GetComponent<Button>().onClick.AddListener(NextPage);
        _root.Find("Bg/5/next").GetComponent<Button>().onClick.AddListener(NextPage);
        _root.Find("Bg/6/next").GetComponent<Button>().onClick.AddListener(NextPage);

        _root.Find("Bg/2/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);
        _root.Find("Bg/3/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);
        _root.Find("Bg/4/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);
        _root.Find("Bg/5/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);
        _root.Find("Bg/6/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);
        _root.Find("Bg/7/previous").GetComponent<Button>().onClick.AddListener(PreviousPage);

        btn_pass.onClick.AddListener(OnCloseBtnClick);
        btn_close.onClick.AddListener(OnCloseBtnClick);
    }
    public void Show()
    {
        curIndex = 0;
        _root.gameObject.SetActive(true);
        _root.SetAsLastSibling();
        // Bg is placed one page width to the right and then slid to 0, so page 1 fills the screen.
        bgGo.GetComponent<RectTransform>().anchoredPosition = new Vector2(1280, 0);
        bgGo.transform.DOLocalMoveX(0, 0.4f);
    }
    private void NextPage()
    {
        AudioManager.PlayBtnClick();
        curIndex = curIndex + 1 > totalPage ? totalPage : curIndex + 1;
        // Bg moves to -1280 times the index: index 3 puts it at -3840, showing page 4.
        bgGo.transform.DOLocalMoveX(-1280 * curIndex, 0.4f);
    }

    private void PreviousPage()
    {
        AudioManager.PlayBtnClick();
        curIndex = curIndex - 1 < 0 ? 0 : curIndex - 1;
        bgGo.transform.DOLocalMoveX(-1280 * curIndex, 0.4f);
    }
    private void OnCloseBtnClick()
    {
        btn_close.interactable = false;
        btn_pass.interactable = false;

        // Slides Bg one more page width left so the current page leaves to the left. It then hides
        // the guide and re-enables both buttons.
        bgGo.transform.DOLocalMoveX(-1280 * (curIndex + 1), 0.4f).OnComplete(() =>
        {
            _root.gameObject.SetActive(false);
            btn_close.interactable = true;
            btn_pass.interactable = true;
            // isBeginner is set when a player names themselves for the first time in
            // UI_SetNamePanel.
            if (GameInfo.Instance().isBeginner)
            {
                GetParent().FindChild<UI_BeginnerGuide>().MoveMask();
            }
        });
    }
}
