/*
 * Static front for the game's single AudioSystem. SetAudioSystem stores the instance that
 * GameManager builds, and every other method forwards to it, so any call made before that reaches
 * a null field. Effect names get a folder prefix under SoundEffect/ and go to the shared effect
 * source. Background names go to the looping background source. The Sound and Bgm options from
 * RecordSetPanelOption decide muting and are read fresh on each call, both defaulting to on.
 */
using UnityEngine;
using Shearing;

public class AudioManager
{
    private static AudioSystem m_audioSystem = null;
    public AudioManager()
    {

    }

    public static void SetAudioSystem(AudioSystem audioSystem)
    {
        m_audioSystem = audioSystem;
    }

    /// <summary>
    /// 按键播放声音处理
    /// </summary>
    //游戏按键声音的处理
    public static void PlayBtnClick()
    {
        // When Sound is off the click is skipped rather than played muted.
        if (RecordSetPanelOption.GetBoolOption("Sound", true))
        {
            m_audioSystem.PlayEffect("SoundEffect/Common/button");
        }
    }
    #region 音效
    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="name">启动名称</param>
    /// <param name="isLoop">是否循环</param>
    public static void PlayEffect(string name, bool isLoop = false)
    {
        // Plays first and then mutes or unmutes the effect source by the Sound option, so with
        // sound off the clip still plays silently and the mute stays on for later effects.
        m_audioSystem.PlayEffect("SoundEffect/Effect/" + name, isLoop);
        bool setState = RecordSetPanelOption.GetBoolOption("Sound", true);
        m_audioSystem.SetEffectMusicState(setState);
    }

    /// <summary>
    /// 关闭音效部分的音频播放
    /// </summary>
    public static void StopEffectAudio()
    {
        m_audioSystem.StopEffectAudio();
    }
    #endregion

    #region 背景
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    /// <param name="name">音乐名称</param>
    public static void PlayBg(string name)
    {
        m_audioSystem.PlayBg("SoundEffect/Bg/" + name);
        bool setState = RecordSetPanelOption.GetBoolOption("Bgm", true);
        m_audioSystem.SetBGMState(setState);
    }

    internal static void SetBGMState(bool isOn)
    {
        m_audioSystem.SetBGMState(isOn);
    }

    internal static void SetEffectMusicState(bool isOn)
    {
        m_audioSystem.SetEffectMusicState(isOn);
    }
    #endregion
    /// <summary>
    /// 物品制作时的声音播放
    /// </summary>
    /// <param name="soundName"></param>
    /// <param name="success"></param>
    public static void PlayItemSound(string soundName, bool success = true)
    {
        if (RecordSetPanelOption.GetBoolOption("Sound", true))
        {
            if (success)
            {
                // A true success picks the Item_0 folder and false picks Item_1, with the same
                // soundName in both.
                m_audioSystem.PlayEffect("SoundEffect/Effect/Item_0/" + soundName);
            }
            else
            {
                m_audioSystem.PlayEffect("SoundEffect/Effect/Item_1/" + soundName);
            }
        }
    }
    public static void StopAllAudio()
    {
        m_audioSystem.StopAllAudio();
    }
}
