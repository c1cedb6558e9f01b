/*
 * Builds and drives the match selection screen for the current big level from XGameConfigs and
 * LocalDB. Each show rebinds the scroll listener, looks up the unlock panel and panel animator on
 * first use, then resetItems rebuilds one list item per match and wires each item's toggle to
 * OnSelectChanged. Selecting an item writes XGlobal.curSubLv, fills the preview picture, field
 * name, best time, car limit and mode text, and enables or greys the race button. XGlobal.curBigLv
 * and LocalDB state are shared with the rest of the game and read again on every rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using XUtils;

public class UISelectMatch : BaseUI
{
    public ScrollRect uiMatchListScrollView;
    public RectTransform uiMatchItemRoot;
    public Text uiLevelName;
    public RawImage uiPicture;
    public RawImage uiBG;


    //文字 活动场地名字
    public Text uiFieldName;
    //文字 模式介绍
    public Text modeInfo;
    //最快时间
    public Text bestTime;
    //限制车型
    public Text limitCarInfo;
    //图标
    public Image[] pageIcons;

    /// <summary>
    /// Set from the chosen item's index in OnSelectChanged; NonSerialized keeps it out of the
    /// Inspector and out of serialized data.
    /// </summary>
    [NonSerialized]
    public int matchIndex;

    private ToggleGroup matchListToggleGroup;
    /// <summary>
    /// Item currently marked Selected; used to skip reselecting the same item and to clear the
    /// previous highlight.
    /// </summary>
    private UIMatchListItem selectedItem;

    /// <summary>
    /// Found on the first show together with panelAnim; resetItems and onClose use them, so show
    /// must have run first.
    /// </summary>
    private Transform unlockPanel;

    //这个组件放在Panel上
    private Animator panelAnim;

    /// <summary>
    /// Set true when resetItems starts and cleared after a 0.2 delay; nothing shown here reads it.
    /// </summary>
    private bool tweening;

    void Awake()
    {


        // The item root's ToggleGroup keeps the list items mutually exclusive and is queried in
        // OnSelectChanged for the active toggle.
        matchListToggleGroup = uiMatchItemRoot.GetComponent<ToggleGroup>() ;
        // Gives the button its own copy of its material, so the shader swaps in resetItems and
        // OnSelectChanged change only this button and not the shared material asset.
        Material material = transform.Find("Panel/Btn-RaceNow").GetComponent<Image>().material;
        transform.Find("Panel/Btn-RaceNow").GetComponent<Image>().material = Instantiate(material);

    }




    public override void show(System.Action showCompleteEvent = null)
    {
        base.show(showCompleteEvent);

        if (uiMatchListScrollView == null || uiMatchListScrollView.IsDestroyed())
        {
            return;
        }

        // Removing before adding keeps a single OnScroll registration when show is called
        // repeatedly.
        uiMatchListScrollView.onValueChanged.RemoveListener(OnScroll);
        uiMatchListScrollView.onValueChanged.AddListener(OnScroll);

        if (unlockPanel == null)
        {
            unlockPanel = trans.Find("Unlock");
            panelAnim = trans.Find("Panel").GetComponent<Animator>();
        }

        tweening = false;

        resetItems();

      
    }

    public override void hide(System.Action hideCompleteEvent = null)
    {
        base.hide(hideCompleteEvent);

        if (uiMatchListScrollView == null || uiMatchListScrollView.IsDestroyed())
        {
            return;
        }

        uiMatchListScrollView.onValueChanged.RemoveListener(OnScroll);
    }


    void OnScroll(Vector2 contentPosition)
    {

    }

    /// <summary>
    /// Called by every item toggle on each value change, but only a change to on does any work. The
    /// group's first active toggle identifies the item, so an on event with no active toggle
    /// throws.
    /// </summary>
    void OnSelectChanged(bool select)
    {
        if (select)//当前表项需要被选中
        {
            var enumerator = matchListToggleGroup.ActiveToggles().GetEnumerator();
            if (!enumerator.MoveNext())
            {
                throw new System.InvalidProgramException();
            }
            var toggle = enumerator.Current;
            UIMatchListItem uimatch = toggle.GetComponent<UIMatchListItem>();

            // Reselecting the already selected item leaves the panel unchanged.
            if (selectedItem != uimatch)
            {
                // Writes the chosen index into XGlobal.curSubLv, which the best time lookup below
                // reads.
                matchIndex = uimatch.index;
				XGlobal.curSubLv = matchIndex;
				XGameConfigs.Match matchConfig = XGameConfigs.instance.matchLevels[XGlobal.curBigLv].matches[matchIndex];
				// The preview texture is loaded from Resources by scene name; if it is missing,
				// the previous picture stays.
				Texture2D bkTex = Resources.Load<Texture2D>("RaceFieldTextures/" + matchConfig.showSceneName);
				if(bkTex != null)
				{
					uiPicture.texture = bkTex;
				}

                uiFieldName.text = matchConfig.showSceneName;
                var fadeshow = uiPicture.GetComponent<UIFadeImage>();
                // Enabling the fade component the first time starts it; once it is enabled, Play
                // restarts it for each new selection.
                if (!fadeshow.enabled)
                {
                    fadeshow.enabled = true;
                }
                else
                {
                    fadeshow.Play();
                }

                uimatch.Selected = true;

                if (selectedItem != null)
                {
                    selectedItem.Selected = false;
                }
                selectedItem = uimatch;

                Transform button = transform.Find("Panel/Btn-RaceNow");
                button.GetComponent<Animator>().Play(0);
                // Locked matches get a disabled button drawn with the grey shader; unlocked ones
                // get the default shader.
                button.GetComponent<Button>().interactable = uimatch.unlockedState;

                if (uimatch.unlockedState)
                {
                    button.GetComponent<Image>().material.shader = Shader.Find("UI/Default");

                }
                else
                {
                    button.GetComponent<Image>().material.shader = Shader.Find("UI/Default Grey");

                }


                //最快时间
                bestTime.text = Tools.convertToMinuteTime((int)(LocalDB.getLevelBestTime(XGlobal.curBigLv, XGlobal.curSubLv) * 1000));
                //限制车型
                limitCarInfo.text = "Any Car";
                // A fixed car index takes precedence over a car range; with neither, the text
                // stays "Any Car". A range value outside S to D leaves carlevel null.
                if (matchConfig.needCarIdx >= 0)
                {
                    //需要固定Idx
                    limitCarInfo.text = "Only \"" + (XGameConfigs.instance.cars[matchConfig.needCarIdx]).name + "\"";
                }
                else if (matchConfig.needCarRange != XGameConfigs.CarRange.None)
                {
                    //需要车辆的等级范围
                    string carlevel = null;
                    switch (matchConfig.needCarRange)
                    {
                        case XGameConfigs.CarRange.S:
                            carlevel = "S";
                            break;
                        case XGameConfigs.CarRange.A:
                            carlevel = "A";
                            break;
                        case XGameConfigs.CarRange.B:
                            carlevel = "B";
                            break;
                        case XGameConfigs.CarRange.C:
                            carlevel = "C";
                            break;
                        case XGameConfigs.CarRange.D:
                            carlevel = "D";
                            break;
                    }

                    limitCarInfo.text = "Only \"" + carlevel + "\" Level Car";
                }


                //描述
                if ((int)matchConfig.type < XGlobal.instance.matchModeInfo.Length)
                {
                    // Mode text is indexed by the match type's numeric value and updated only when
                    // that index is in range; otherwise the previous text stays.
                    modeInfo.text = XGlobal.instance.matchModeInfo[(int)matchConfig.type];
                }

            }


        }
    }


    public override void HideAnimationEnd()
    {
        base.HideAnimationEnd();

    }

    void resetItems()
    {
        // Rebuilds the list for XGlobal.curBigLv and resets the race button to disabled and grey
        // until a selection is made.
        tweening = true;

        // Turning the panel off and on again restarts its Animator before State is set to 1.
        panelAnim.gameObject.SetActive(false);
        panelAnim.gameObject.SetActive(true);
        panelAnim.SetInteger("State", 1);

        var button = trans.Find("Panel/Btn-RaceNow");
        button.GetComponent<Button>().interactable = false;
        button.GetComponent<Image>().material.shader = Shader.Find("UI/Default Grey");

        Tools.DestroyChildren(uiMatchItemRoot);

        XGameConfigs.MatchLevel[] matchLevels = XGameConfigs.instance.matchLevels;
        XGameConfigs.MatchLevel cfgMatches = matchLevels[XGlobal.curBigLv];

        // Shows stars earned against three per match; for example, 5 matches give "x/15".
        trans.Find("Title/BG/Lab-StarCount").GetComponent<Text>().text = LocalDB.getBigLevelStar(XGlobal.curBigLv) + "/" + (cfgMatches.matches.Length * 3);
        uiLevelName.text = cfgMatches.name;

        bool isLevelUnlocked = LocalDB.isBigLevelUnlocked(XGlobal.curBigLv);
        bool isForceUnlocked = LocalDB.isBigLevelForceUnlocked(XGlobal.curBigLv);

		var lastPlayInfo = LocalDB.lastPlaySubLv;
		int lastPlayBigLv = LocalDB.lastPlayBigLv;
  

        XGameConfigs.Match cfgMatch = null;
        UIMatchListItem uiItem = null;

        for (int j = 0, length = cfgMatches.matches.Length;
            j < length; ++j)
        {
            cfgMatch = cfgMatches.matches[j];

            uiItem = Tools.instantiateUI(XGamePrefabs.instance.uiMatchListItem, uiMatchItemRoot).GetComponent<UIMatchListItem>();
            uiItem.matchType.text = XGameConfigs.GetMatchTypeName(cfgMatch.type);
            uiItem.fieldName.text = cfgMatch.showSceneName;
            uiItem.toggle.group = matchListToggleGroup;
            // The listener is attached before isOn may be set below, so restoring the last played
            // match runs OnSelectChanged and sets selectedItem.
            uiItem.toggle.onValueChanged.AddListener(OnSelectChanged);
            uiItem.index = j;
            // An item is unlocked if the big level is force unlocked, or if the level is unlocked
            // and the player's total stars reach the match's unlockStarNum.
            uiItem.updateUnlockedState(isForceUnlocked || (isLevelUnlocked && LocalDB.totalStar >= cfgMatch.unlockStarNum), cfgMatch.unlockStarNum);

           
            // Compares against the saved sub level string built from the big level and the item
            // index; for example, big level 2 and j 3 give "23".
            if (XGlobal.curBigLv == lastPlayBigLv && (XGlobal.curBigLv + "" + j).Equals(lastPlayInfo))
            {
                uiItem.toggle.isOn = true;
            }
        }


        // Highlights the icon for the current big level in green and all others in white.
        for (int i = pageIcons.Length - 1; i >= 0; i--)
        {
            if(i == XGlobal.curBigLv)
            {
                pageIcons[i].color = Color.green;
            }
            else
            {
                pageIcons[i].color = Color.white;
            }
        }




        if (isLevelUnlocked)
        {
            unlockPanel.gameObject.SetActive(false);

            // After a 0.15 delay, scrolls the list so the previously selected item sits about 1.5
            // rows below the top.
            DelayInvoke.delayDo(delegate ()
            {
                if (XGlobal.curBigLv == lastPlayBigLv && selectedItem != null )
                {
                    //重复进入同一场次界面    根据上次选中的场次  自动偏移滑动列表的位置
                    float tmp =  (selectedItem.index - 1.5f);
                    // For example, index 4 gives 2.5; with 10 matches on a root 1000 high each row
                    // is 100, so the root moves to 250. Indexes 0 and 1 clamp to 0.
                    if (tmp < 0)
                    {
                        tmp = 0;
                    }
                    uiMatchItemRoot.anchoredPosition = new Vector2(uiMatchItemRoot.anchoredPosition.x, uiMatchItemRoot.rect.height  / (cfgMatches.matches.Length) * tmp);
                }
            }, 0.15f);
        }
        else
        {
            // A locked big level resets the list to the top and shows the unlock panel with total
            // stars against the level's star threshold and its unlock price truncated to an int.
            uiMatchItemRoot.anchoredPosition = new Vector2(uiMatchItemRoot.anchoredPosition.x, 0);
            unlockPanel.gameObject.SetActive(true);
            unlockPanel.Find("BG/StarNum").GetComponent<Text>().text = LocalDB.totalStar + "/" + cfgMatches.unlockStarNum;
            unlockPanel.Find("BG/MoneyNum").GetComponent<Text>().text = ((int)cfgMatches.unlockPrice.price).ToString();
        }

        DelayInvoke.delayDo(delegate ()
        {
            tweening = false;
        }, 0.2f);
    }





    public void onLeftBtn()
    {
     
    }

    public void onRightBtn()
    {
       
    }


    /// <summary>
    /// 关闭解锁界面
    /// </summary>
    public void onClose()
    {
        unlockPanel.gameObject.SetActive(false);
    }

    public void onUnlock()
    {
        
    }
}
