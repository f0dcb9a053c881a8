/*
 * Slides two pages sideways with 0.3-second DOTween moves. Home brings SecondPage to x = 0 and
 * pushes FirstPage to -Offset, while NextPage returns FirstPage to 0 and moves SecondPage out to
 * +Offset.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public static class UISwitch {
    public static void Home(float Offset,GameObject FirstPage,GameObject SecondPage) {
        FirstPage.transform.DOLocalMoveX(-Offset, 0.3f);
        SecondPage.transform.DOLocalMoveX(0, 0.3f);
    }
    public static void NextPage(float Offset, GameObject FirstPage, GameObject SecondPage) {
        FirstPage.transform.DOLocalMoveX(0, 0.3f);
        SecondPage.transform.DOLocalMoveX(Offset, 0.3f);
    }
}
