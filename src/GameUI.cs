/*
 * Drives the in-race heads-up display. Awake looks up the child UI objects, Start resets the HUD
 * for the current match, and Update refreshes speed, race time and the elimination countdown.
 * Other race code calls the public methods to push lap, rank, nitro, tip and guide changes.
 * Dialogs and scene changes come in as messages through handleMsg, because the component registers
 * itself with MsgFacade as a mediator. Pause state lives in static flags together with
 * Time.timeScale, and pauseGame and resumeGame always set the two together. The countdown, the
 * finish sequence and the tips are chained through Go tweens and delayed callbacks, so each later
 * step runs only after the step before it completes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class GameUI : MonoBehaviour , MsgMediator
{
		/// <summary>
		/// Set in Awake to the most recent instance; keyProp and the prop button handlers reach the
		/// UI hierarchy through it.
		/// </summary>
		public static GameUI instance = null;
		public enum TipType {FlyTime,DriftDis,CityBreak,SafeDrive,BrushPast,PerfectNitro}
		
		/// <summary>
		/// Update counts frames, not seconds: the counter rises to 3 before it resets, so
		/// updateRaceTime runs once every INTERVAL_TIME + 1 frames.
		/// </summary>
		const int INTERVAL_TIME = 2;	// 固定时间间隔

		/// <summary>
		/// While true, Update returns at once, so the race time, the elimination timer and the prop
		/// key stop. pauseGame sets it and resumeGame clears it.
		/// </summary>
		public static bool gamePause;
		/// <summary>
		/// Becomes true at the peak of the "1" countdown flash. The elimination timing in Update
		/// waits for it. Awake resets it on each level load.
		/// </summary>
		public static bool isReady;
		/// <summary>
		/// Guards gameOver so the finish sequence runs only once per level load.
		/// </summary>
		public static bool levelComplete;

		public RatingDlg ratingDlg;
		public PauseDlg pauseDlg;
		public RaceOverDlg raceOverDlg;
		public MaintainDlg maintainDlg;
		public UpgradeCarDlg upgradeCarDlg;
		public InnerShop innerShop;
		public RankDlg rankDlg;
		public ChangeNameDlg changeNameDlg;

		public Transform baseUI;
		public Text lap;
		public Text rank;
		public Text speed;
		public Text totalTime;
		public Slider nitroBar;
		public Text bestTime;
		public Transform reverseDirTip;
		public Text rankIdx;
		public Text rankTip;
		public RectTransform frontCarTip;
		public Text frontCarDis;
		public Transform vsCarTip;
		public Text vsCarDis;
		public Transform moneyPanel;
		public GameObject waitMask;
		public RectTransform driftTip;
		public RectTransform flyTimeTip;
		/// <summary>
		/// Race statistics written by other code. reset zeroes the fly, drift and four count fields
		/// and sets reduceMaintainNum to 10; perfectDrift is not assigned in this class.
		/// </summary>
		[HideInInspector] public float totalFlyTime;
		[HideInInspector] public float totalDriftDis;
		[HideInInspector] public int cityBreakCount;
		[HideInInspector] public int safeDriveCount;
		[HideInInspector] public int brushPastCount;
		[HideInInspector] public int perfectNitroCount;
		[HideInInspector] public int perfectDrift;
		[HideInInspector] public float reduceMaintainNum;
		public GameObject PropBtn;
		
		Transform trans;
		/// <summary>
		/// Tips currently on screen, in the order they appeared. A tip's index decides its vertical
		/// slot in updateTips.
		/// </summary>
		List<RectTransform> tipsList = new List<RectTransform>();
		Image bgMask;
		Text driftTipNum;
		Text flyTimeNum;
		/// <summary>
		/// Y of the first tip slot, taken from flyTimeTip's layout position in Awake. Each later
		/// slot sits 50 units lower.
		/// </summary>
		float firstTipY;
		RectTransform cityBreakTip;
		RectTransform safeDriveTip;
		RectTransform brushPastTip;
		RectTransform perfectNitroTip;
		Transform ctrlTilt;
		Transform ctrlTouch;
		RectTransform guideHandL;
		RectTransform guideHandR;
		Transform guideTips;
		GameObject eliminationObj;
		Text eliminationTimeTip;
		GameObject eliminationTipObj;
		RectTransform canvasTrans;
		Transform countDown;
		Transform uiCamTrans;
		/// <summary>
		/// Once true, totalTime keeps its colour. Elimination matches preset it to true, so the red
		/// over-best-time colour never applies there.
		/// </summary>
		bool totalTimeColorChanged;
		/// <summary>
		/// Best time in seconds read in reset. A value of 0 or less is treated by updateRaceTime as
		/// "no record".
		/// </summary>
		float curLvBestTime;
		/// <summary>
		/// Seconds between eliminations once the elimination timer is visible; restored to 20 after
		/// each elimination.
		/// </summary>
		float eliminationTime = 20;
		/// <summary>
		/// Grace period in seconds before the elimination timer first appears. It becomes -1 once
		/// spent.
		/// </summary>
		float readyEliminateTime = 20;
		/// <summary>
		/// Last tween started on nitroBar. It is only checked for null before updateNitroBar kills
		/// tweens on the bar.
		/// </summary>
		GoTween	nitroTween;
		int intervalTimer = 0;
		/// <summary>
		/// Handle of the pending speed-up restore coroutine. Keeping it lets a second pickup stop
		/// the first timer instead of letting it restore nitro consumption early.
		/// </summary>
		Coroutine speedUpCoroutine;
		
		
		void Awake ()
		{
				instance = this;
				trans = transform;
				isReady = false;
				levelComplete = false;
				// The handlers that load another scene call removeMediator before loading, which
				// balances this registration.
				MsgFacade.registorMediator (this);
				
				// bgMask is null only on this component's first Awake, so these lookups run once.
				// Every named child must exist, because Find returns null for a missing one and
				// the chained GetComponent or SetActive call would then throw.
				if (bgMask == null) {
						bgMask = trans.Find ("BgMask").GetComponent<Image> ();
						bgMask.gameObject.SetActive (false);
						driftTipNum = driftTip.Find ("Lab").GetComponent<Text> ();
						flyTimeNum = flyTimeTip.Find ("Lab").GetComponent<Text> ();
						perfectNitroTip = baseUI.Find ("PerfectNitroTip").GetComponent<RectTransform> ();
						cityBreakTip = baseUI.Find ("CityBreakTip").GetComponent<RectTransform> ();
						safeDriveTip = baseUI.Find ("SafeDriveTip").GetComponent<RectTransform> ();
						brushPastTip = baseUI.Find ("BrushPastTip").GetComponent<RectTransform> ();
						firstTipY = flyTimeTip.anchoredPosition.y;
						ctrlTilt = baseUI.Find ("Control-Tilt");
						ctrlTouch = baseUI.Find ("Control-Touch");
						guideHandL = baseUI.Find ("GuideHandL").GetComponent<RectTransform> ();
						guideHandR = baseUI.Find ("GuideHandR").GetComponent<RectTransform> ();
						guideHandL.gameObject.SetActive (false);
						guideHandR.gameObject.SetActive (false);
						// hide all guide tips
						guideTips = baseUI.Find ("GuideTips");
						guideTips.gameObject.SetActive (false);
						// Hides each guide group and every child tip inside it, so that no guide
						// text shows until showGuide activates a specific one.
						Transform _guideTouch = null;
						for (int i = guideTips.childCount - 1; i >= 0; --i) {
								guideTips.GetChild (i).gameObject.SetActive (false);
								_guideTouch = guideTips.GetChild (i);
								for (int j = _guideTouch.childCount - 1; j >= 0; --j) {
										_guideTouch.GetChild (j).gameObject.SetActive (false);
								}
						}
						
						eliminationObj = baseUI.Find ("EliminationTimer").gameObject;
						eliminationObj.SetActive (false);
						eliminationTimeTip = eliminationObj.transform.Find ("Time").GetComponent<Text> ();
						
						eliminationTipObj = baseUI.Find ("EliminationTip").gameObject;
						eliminationTipObj.SetActive (false);
						
						canvasTrans = trans.GetComponent<RectTransform> ();
						
						// The UI camera comes from the GameCamera prefab in Resources and becomes
						// the canvas camera. Any camera previously assigned to the canvas is
						// deactivated. The countdown digits live under this camera object, not
						// under the canvas.
						uiCamTrans = Instantiate (Resources.Load<Transform> ("GameCamera"));
						Canvas canvas = canvasTrans.GetComponent<Canvas> ();
						if (canvas.worldCamera != null) {
								canvas.worldCamera.gameObject.SetActive (false);
						}
						canvas.worldCamera = uiCamTrans.GetComponent<Camera> ();
						countDown = uiCamTrans.Find ("Countdown");
						countDown.gameObject.SetActive (false);
						// Every digit starts hidden. setCountDown later shows and hides them by
						// child name.
						for (int i = countDown.childCount - 1; i >= 0; --i) {
								countDown.GetChild (i).gameObject.SetActive (false);
						}
				}
		}
		
		void Start ()
		{
				// Runs after the Awake of every object in the scene, so reset can read
				// RaceScene.instance and XGlobal match data prepared there.
				init ();
				reset ();
		}

		void Update(){
			if(gamePause) {
				return;
			}
			
			intervalTimer ++;
			if (intervalTimer > INTERVAL_TIME) {
				intervalTimer = 0;
				//更改固定时间间隔相关刷新
				updateRaceTime ();
			}
			// Elimination timing advances only after the countdown has finished and while more
			// than one racer is left. With a single racer the timer freezes.
			if (isReady && XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination && RaceScene.instance.getRacerCount () > 1) {
				updateEliminationTime ();
			}
			// The prop keyboard shortcut is checked on every unpaused frame.
			keyProp ();			
		}
		
		/// <summary>
		/// UI回调
		/// </summary>
		/// <param name="obj">Object.</param>
		public void onClick (GameObject obj)
		{
				// Dispatches on the clicked object's name. Pause, camera and control-mode buttons
				// do nothing while GuideItem.forceGuiding is true.
				switch (obj.name) {
				case "BtnPause":
						if(!GuideItem.forceGuiding)
							MsgFacade.sendMsg (MsgFacade.MsgType.ShowPauseDlg, null, null);
						break;
				case "BtnCamera":
						if(!GuideItem.forceGuiding)
							XCarCamera.instance.changeCamMode ();
						break;
				case "BtnControl":
						if(!GuideItem.forceGuiding)
						{
							LocalDB.ControlMode _mode;
							 // Flips between the two control modes, persists the choice and
							 // rebinds the car inputs.
							 if(LocalDB.controlMode == LocalDB.ControlMode.Tilt)
								_mode = LocalDB.ControlMode.Touch;
							else
								_mode = LocalDB.ControlMode.Tilt;
							LocalDB.updateControlMode (_mode);
							updateCarCtrl();
						}
						break;
				// Tilt and Touch are the buttons of the Control-Option panel opened by the
				// SelectControl guide step. Choosing one hides the panel, saves the mode, rebinds
				// the inputs and calls hideGuide, which also resumes the game.
				case "Tilt":
						baseUI.Find ("Control-Option").gameObject.SetActive (false);
						LocalDB.updateControlMode (LocalDB.ControlMode.Tilt);
						updateCarCtrl ();
						hideGuide ();
						break;
				case "Touch":
						baseUI.Find ("Control-Option").gameObject.SetActive (false);
						LocalDB.updateControlMode (LocalDB.ControlMode.Touch);
						updateCarCtrl ();
						hideGuide ();
						break;
				}
		}
		
		/// <summary>
		/// 开始倒计时
		/// </summary>
		public void startCountDown (Action countDownComplete)
		{
				// Each digit phase works the same way. The digit is shown, the white mask fades
				// in, and at full white the start camera switches and the digit hides. When the
				// fade-out ends, the next phase begins. Each phase waits 1 s, fades in for 0.3 s
				// and fades out for 0.3 s, so "3" and "2" take 1.6 s each. "1" adds a 0.4 s hold
				// and takes 2.0 s, which puts GO about 5.2 s after the call.
				RaceScene.instance.showStartCam (0);
				countDown.gameObject.SetActive (true);	
				setCountDown ("3", true);
				showWhiteBgMask (1f, 0.3f, () => {
						RaceScene.instance.showStartCam (1);
						setCountDown ("3", false);
				}, 0f, 0.3f, () => {
						setCountDown ("2", true);
						showWhiteBgMask (1f, 0.3f, () => {
								RaceScene.instance.showStartCam (2);
								setCountDown ("2", false);
						}, 0f, 0.3f, () => {
								setCountDown ("1", true);
								showWhiteBgMask (1f, 0.3f, () => {
										// isReady turns true here, at the peak of the last flash,
										// before GO appears. Camera tweens on the race camera are
										// killed at the same moment.
										isReady = true;
										setCountDown ("1", false);
										Go.killAllTweensWithTarget (XCarCamera.instance.transform);
										RaceScene.instance.autoSetGameQuality (15f);
								}, 0.4f, 0.3f, () => {
										setCountDown ("GO", true);
										if (countDownComplete != null) {
												// The caller's callback runs as GO appears. The HUD
												// itself shows 0.9 s later, and GO hides a further
												// 1.0 s after that.
												countDownComplete ();
										}
										StartCoroutine(DelayInvoke.start(() => {
										baseUI.gameObject.SetActive (true);
										baseUI.Find ("Control-Option").gameObject.SetActive (false);
											// During a forced guide both control sets stay hidden,
											// and the SelectControl step opens the Control-Option
											// panel. That step also freezes the game, because
											// showGuide pauses immediately.
											if(GuideItem.forceGuiding) {
												
												ctrlTilt.gameObject.SetActive(false);
												ctrlTouch.gameObject.SetActive(false);

												GuideItem.curGuideType = GuideItem.GuideType.SelectControl;
												showGuide(GuideItem.GuideType.SelectControl);
											}
									StartCoroutine(DelayInvoke.start(() => {
										setCountDown ("GO", false);
										countDown.gameObject.SetActive (false);
										}, 1.0f));
									}, 0.9f));	
								});
						});
				});
		}
		
		void init ()
		{
				// The HUD stays hidden until the countdown's delayed step activates it.
				baseUI.gameObject.SetActive (false);
				if (reverseDirTip != null) {
						reverseDirTip.gameObject.SetActive (false);
				}
				// Stored best time is in seconds, and convertToMinuteTime takes milliseconds. For
				// example, 83.456 s is passed as 83456.
				bestTime.text = XUtils.Tools.convertToMinuteTime ((int)(LocalDB.getLevelBestTime (XGlobal.curBigLv, XGlobal.curSubLv) * 1000));		
		}
		
		void reset ()
		{
				ratingDlg.hide ();
				pauseDlg.hide ();
				raceOverDlg.hide ();
				maintainDlg.hide ();
				moneyPanel.gameObject.SetActive (false);
				lap.text = "1/" + XGlobal.instance.curCfgMatch.lap;
				// Shows N/N, where N is the configured AI racers plus the player. For example, 5
				// racers gives "6/6", so the player starts listed last.
				rank.text = (XGlobal.instance.curCfgMatch.racers.Length + 1).ToString () + "/" + (XGlobal.instance.curCfgMatch.racers.Length + 1).ToString ();
				speed.text = ((int)(RaceScene.instance.playerCarEngine.currentSpeedKPH)).ToString ();
				totalTime.text = "00:00:00";
				totalTime.color = Color.white;
				nitroBar.value = 0f;
				flyTimeTip.gameObject.SetActive (false);
				tipsList.Clear ();
				totalFlyTime = 0f;
				totalDriftDis = 0f;
				cityBreakCount = 0;
				safeDriveCount = 0;
				brushPastCount = 0;
				perfectNitroCount = 0;
				readyEliminateTime = 20;
				eliminationTime = 20;
				// The lap counter is hidden in elimination matches, which are not lap-based here.
				baseUI.Find ("DynamicUI/TitleCenter/Lap").gameObject.SetActive (XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination);
				reduceMaintainNum = 10;
				curLvBestTime = LocalDB.getLevelBestTime (XGlobal.curBigLv, XGlobal.curSubLv);
				if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.Elimination) {
					totalTimeColorChanged = true;
				} else {
					totalTimeColorChanged = false;
				}
				Transform timeTrial = baseUI.Find ("TimeTrial");
				// Thresholds are labelled in reverse: timeStar[2] is shown for first place and
				// timeStar[0] for third. gameOver ranks against the array in the same order.
				if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail) {
						timeTrial.gameObject.SetActive (true);
						timeTrial.Find ("Lab-1st").GetComponent<Text> ().text = XUtils.Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [2] * 1000));
						timeTrial.Find ("Lab-2nd").GetComponent<Text> ().text = XUtils.Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [1] * 1000));
						timeTrial.Find ("Lab-3rd").GetComponent<Text> ().text = XUtils.Tools.convertToMinuteTime ((int)(XGlobal.instance.curCfgMatch.timeStar [0] * 1000));
				} else {
						timeTrial.gameObject.SetActive (false);
				}
				// Binds the car inputs for the saved control mode and hides the versus tip.
				updateCarCtrl ();
				updateVsTip (false);
				// Closes the SDK banner when LocalDB.hasFreeAd is set.
				if (LocalDB.hasFreeAd) {
						RiseSdk.Instance.CloseBanner ();
				}
		}
		
		/// <summary>
		/// With a positive delay the pause flag is set at once, but timeScale drops to 0 only when
		/// an empty tween of that length on trans completes. resumeGame kills that tween, so a
		/// quick resume is not undone by the pending freeze. showGuide passes -1 to freeze
		/// immediately.
		/// </summary>
		public void pauseGame (float delayTime = 0.5f)
		{
				if (delayTime > 0) {
						Go.to (trans, delayTime, new GoTweenConfig ())
								.setOnCompleteHandler ((c) => {
										Time.timeScale = 0;
								});
				} else {
						Time.timeScale = 0;
				}
				gamePause = true;
		}
		
		public void resumeGame ()
		{
				// Kills a pending delayed pause before restoring time, so the tween cannot set
				// timeScale back to 0 afterwards.
				Go.killAllTweensWithTarget (trans);
				Time.timeScale = 1;
				gamePause = false;
		}
		
		/// <summary>
		/// Speed is truncated to whole km/h, and the run time is passed in milliseconds. The time
		/// turns red the first time it exceeds the stored best. With no best recorded, the
		/// best-time label simply mirrors the running time.
		/// </summary>
		void updateRaceTime ()
		{
				speed.text = ((int)(RaceScene.instance.playerCarEngine.currentSpeedKPH)).ToString ();
				totalTime.text = XUtils.Tools.convertToMinuteTime ((int)(RaceScene.instance.playerCarEngine.totalRunTime * 1000));	
				if (curLvBestTime > 0f) {
						if (!totalTimeColorChanged && XGlobal.instance.curCfgMatch.type != XGameConfigs.MatchType.Elimination && RaceScene.instance.playerCarEngine.totalRunTime > curLvBestTime) {
								totalTimeColorChanged = true;
								totalTime.color = Color.red;
						}
				} else {
						bestTime.text = totalTime.text;	
				}
		}
		
		/// <summary>
		/// Works in two phases. First readyEliminateTime counts down by frame time. Once it is at
		/// or below 0.01 it is set to -1, which switches the branch permanently and shows the timer
		/// panel. Then eliminationTime counts down and is shown truncated, so 19.7 reads "19".
		/// </summary>
		void updateEliminationTime ()
		{
				if (readyEliminateTime > 0) {
						readyEliminateTime -= Time.deltaTime;
						if (readyEliminateTime <= 0.01f) {
								readyEliminateTime = -1;
								eliminationObj.SetActive (true);
						}
				} else {
						eliminationTime -= Time.deltaTime;
						eliminationTimeTip.text = ((int)eliminationTime).ToString ();
						// At expiry the timer is reset to 20, the tip is shown, one car is
						// eliminated, and the rank label is refreshed without the pop-up.
						if (eliminationTime < 0.01f) {
								eliminationTime = 20;
								// The current racer count is read before eliminateCar, so with 6
								// racers the tip reads "6th  Eliminated".
								showEliminationTip (RaceScene.instance.getRacerCount ());
								RaceScene.instance.eliminateCar ();
								updateRankIdx (RaceScene.instance.playerCarEngine.rankIdx, false);
						}
				}
		}
		
		
		/// <summary>
		/// 刷新氮气UI
		/// </summary>
		public void updateNitroBar (float nitroNum, bool tween)
		{
				// Kills any running bar tween first, so two tweens never drive the slider at once.
				if (nitroTween != null) {
						nitroTween = null;
						Go.killAllTweensWithTarget (nitroBar);
				}
				// nitroNum is on a 0–100 scale and the slider on 0–1, so 45 becomes 0.45. With
				// tween set, the bar moves there over 0.3 s.
				if (tween) {
						nitroTween = Go.to (nitroBar, 0.3f, new GoTweenConfig ()
								.floatProp ("value", nitroNum * 0.01f));
				} else {
						nitroBar.value = nitroNum * 0.01f;
				}
		}
		
		public void updateReverseState (bool show)
		{
				reverseDirTip.gameObject.SetActive (show);
		}
		
		public void updateLap (int curLap)
		{
				// curLap is zero-based. For example, 0 in a 3-lap match shows "1/3".
				lap.text = (curLap + 1) + "/" + XGlobal.instance.curCfgMatch.lap;
		}
		
		public void updateRankIdx (int idx, bool showTip = true)
		{
				// The denominator is the live racer count, which shrinks as elimination removes
				// cars.
				rankIdx.text = idx + "/" + RaceScene.instance.getRacerCount ();
				if (showTip) {
						showRankTip (idx);
				}
		}
		
		void showRankTip (int rank)
		{
				rankTip.text = rank.ToString ();	
				// Toggling inactive and then active gives the components on the tip a fresh enable
				// each time, even when the tip was already showing.
				rankTip.gameObject.SetActive (false);
				rankTip.gameObject.SetActive (true);
		}
		
		/// <summary>
		/// The name is written only when showing. Hiding leaves the last text in place.
		/// </summary>
		public void resetFrontCar (bool show, string carName, Vector3 pos, int dis)
		{
				frontCarTip.gameObject.SetActive (show);
				if (show) {
						frontCarTip.Find ("Name").GetComponent<Text> ().text = carName;
						updateFrontCarTip (pos, dis);
				}
		}
		
		public void updateFrontCarTip (Vector3 pos, int dis)
		{
				frontCarDis.text = dis.ToString ();
				// Lifts the anchor point 1.5 units above the car before projecting it to the
				// screen.
				pos.y += 1.5f;
				Vector2 viewPos = Camera.main.WorldToViewportPoint (pos);
				// Maps viewport 0..1 to canvas-centred anchored coordinates as (v - 0.5) * size.
				// For example, viewport (0.75, 0.5) on a 1280×720 canvas gives (320, 0). This
				// relies on the tip being anchored at the canvas centre.
				Vector2 anchorPos = new Vector2 (viewPos.x * canvasTrans.sizeDelta.x - canvasTrans.sizeDelta.x * 0.5f, viewPos.y * canvasTrans.sizeDelta.y - canvasTrans.sizeDelta.y * 0.5f);
				frontCarTip.anchoredPosition = anchorPos;
		}
		
		public void updateVsTip (bool show)
		{
				vsCarTip.gameObject.SetActive (show);
		}
		
		public void updateVsCarDis (int dis)
		{
				vsCarDis.text = dis.ToString ();
		}

		/// <summary>
		/// After delayShowTime, fades the mask from transparent to opaque white over showTime, then
		/// calls showComplete. It then waits delayHideTime, fades back to transparent over
		/// hideTime, calls hideComplete and deactivates the mask. Either callback may be null.
		/// Nothing happens if the mask was never found.
		/// </summary>
		public void showWhiteBgMask (float delayShowTime, float showTime, Action showComplete, float delayHideTime, float hideTime, Action hideComplete)
		{
				if (bgMask != null) {
						// Stops any fade still running on the mask, so the new sequence starts
						// from its own transparent colour.
						Go.killAllTweensWithTarget (bgMask);
						StartCoroutine (DelayInvoke.start (() => {
								Color bgColor = Color.white;
								bgColor.a = 0;
								bgMask.color = bgColor;
								bgMask.gameObject.SetActive (true);

								Go.to (bgMask, showTime, new GoTweenConfig ()
										.colorProp ("color", Color.white))
										.setOnCompleteHandler (c => {
										if (showComplete != null) {
												showComplete ();
										}

										StartCoroutine (DelayInvoke.start (() => {
												Go.to (bgMask, hideTime, new GoTweenConfig ()
														.colorProp ("color", bgColor))
														.setOnCompleteHandler (d => {
														if (hideComplete != null) {
																hideComplete ();
														}
														bgMask.gameObject.SetActive (false);
												});


										}, delayHideTime));
								});
						}, delayShowTime));
				}
		}
		/// <summary>
		/// The same sequence in black. After fading out, the mask is left active but fully
		/// transparent rather than deactivated.
		/// </summary>
		public void showBlackBgMask (float delayShowTime, float showTime, Action showComplete, float delayHideTime, float hideTime, Action hideComplete)
		{
				if (bgMask != null) {
						Go.killAllTweensWithTarget (bgMask);
						StartCoroutine (DelayInvoke.start (() => {
								Color bgColor = Color.black;
								bgColor.a = 0;
								bgMask.color = bgColor;
								bgMask.gameObject.SetActive (true);
								
								Go.to (bgMask, showTime, new GoTweenConfig ()
										.colorProp ("color", Color.black))
										.setOnCompleteHandler (c => {
										if (showComplete != null) {
												showComplete ();
										}
										
										StartCoroutine (DelayInvoke.start (() => {
												Go.to (bgMask, hideTime, new GoTweenConfig ()
														.colorProp ("color", bgColor))
														.setOnCompleteHandler (d => {
														if (hideComplete != null) {
																hideComplete ();
														}});
										}, delayHideTime));
								});
						}, delayShowTime));
				}
		}
		
		#region IMsgMediator impletation
		
		/// <summary>
		/// 消息处理
		/// </summary>
		/// <param name="msgId">Message identifier.</param>
		/// <param name="body">Body.</param>
		/// <param name="action">Action.</param>
		public void handleMsg (MsgFacade.MsgType msgId, object body, Action action)
		{
				// Handlers that leave the scene (RestartGame, BackToGarage, ShowShopDlg,
				// ShowBuyCarTip, ShowCarSaleDlg) first resume, so timeScale is 1 during loading.
				// They then remove this mediator so it receives no further messages.
				switch (msgId) {
				case MsgFacade.MsgType.ShowPauseDlg:	//暂停
						pauseDlg.show (action);
						break;
				case MsgFacade.MsgType.ShowRatingDlg:	//结算
						ratingDlg.show (action);
						break;
				case MsgFacade.MsgType.ShowRaceOverDlg:
						raceOverDlg.show (action);
						break;
				case MsgFacade.MsgType.RestartGame:	//重新开始
						resumeGame ();
						MsgFacade.removeMediator (this);
						// Reloads the current level by its name.
						UILoading.LoadGameLevel (Application.loadedLevelName);
						break;
				case MsgFacade.MsgType.BackToGarage:	//回车库
						resumeGame ();
						MsgFacade.removeMediator (this);
						UILoading.LoadGarageLevel ("Garage", null);
						break;
				case MsgFacade.MsgType.ShowMaintainDlg://显示维修车
						maintainDlg.show (action);
						// The maintain and upgrade dialogs also show the money panel, refreshed
						// with the current balances.
						moneyPanel.gameObject.SetActive (true);	
						updateNums ();				
						break;
				case MsgFacade.MsgType.PaySuccess:
						// body must be a boxed int billing id, because the unboxing cast throws on
						// anything else.
						paySuccess ((int)body);
						break;
				case MsgFacade.MsgType.PayFailed:
						payFailed ((int)body);
						break;
				case MsgFacade.MsgType.ShowUpgradeCar:
						upgradeCarDlg.show (action);
						moneyPanel.gameObject.SetActive (true);	
						updateNums ();
						break;
				case MsgFacade.MsgType.ShowShopDlg:
						resumeGame ();
						MsgFacade.removeMediator (this);
						UILoading.LoadGarageLevel ("Garage", null);
						break;
				case MsgFacade.MsgType.UpdateNums:
						updateNums ();
						break;
				case MsgFacade.MsgType.ShowInnerShop:
						innerShop.show (action);
						break;
				case MsgFacade.MsgType.ShowBuyCarTip:
						resumeGame ();
						MsgFacade.removeMediator (this);
						// The message is sent again, with the same body and action, 0.2 s after
						// the garage finishes loading, so it is handled there instead of here.
						UILoading.LoadGarageLevel ("Garage", () => {
								DelayInvoke.delayDo (() => {
										MsgFacade.sendMsg (MsgFacade.MsgType.ShowBuyCarTip, body, action);
								}, 0.2f);
						});
						break;
				case MsgFacade.MsgType.GetFreeRepairSuccess:
						maintainDlg.repairComplete ((int)body);
						break;
				case MsgFacade.MsgType.ShowRankDlg:
						// When the rank is already uploaded, nothing happens here. Otherwise the
						// fetch flag is cleared and the locally stored rank data is shown.
						if (XGlobal.rankUploaded) {
								
						} else {
								XGlobal.rankGetting = false;
								rankDlg.setRankInfo (LocalDB.localRankData);
								rankDlg.show (null);
						}
						break;
				case MsgFacade.MsgType.ShowCarSaleDlg://显示出售车辆
						resumeGame ();
						MsgFacade.removeMediator (this);
						UILoading.LoadGarageLevel ("Garage", () => {
								DelayInvoke.delayDo (() => {
										MsgFacade.sendMsg (MsgFacade.MsgType.ShowCarSaleDlg, body, action);
								}, 0.2f);
						});
						break;
				case MsgFacade.MsgType.OnBack:
						break;
				default:
						break;
				}
		}
		#endregion

		public void showNitro1Bg(bool show) {
			// Each nitro background hides the shared BG while shown. Because BG follows whichever
			// of the two was called last, hiding one brings BG back even if the other is still
			// active.
			baseUI.Find("Nos1_BG").gameObject.SetActive(show);
			baseUI.Find("BG").gameObject.SetActive(!show);
		}

		public void showNitro2Bg(bool show) {
			baseUI.Find("Nos2_BG").gameObject.SetActive(show);
			baseUI.Find("BG").gameObject.SetActive(!show);
		}
		

				

		/// <summary>
		/// Keeps tipsList as the visible stack, and adding a tip already in the list does not
		/// duplicate it. Every listed tip is then placed at firstTipY - index * 50, so the third
		/// tip sits at firstTipY - 100. Removing a tip moves the ones after it up.
		/// </summary>
		void updateTips (RectTransform rTrans, bool show)
		{
				rTrans.gameObject.SetActive (show);
				if (show) {
						if (!tipsList.Contains (rTrans)) {
								tipsList.Add (rTrans);
						}
				} else {
						tipsList.Remove (rTrans);
				}
				Vector2 anchoredPos;
				for (int i = tipsList.Count - 1; i >= 0; --i) {
						anchoredPos = tipsList [i].anchoredPosition;
						anchoredPos.y = firstTipY - i * 50;
						tipsList [i].anchoredPosition = anchoredPos;
				}
		}
		
		public void resetTip (TipType type, bool show = true)
		{
			// FlyTime and DriftDis stay up until told to hide. Hiding waits 1 s on an empty tween,
			// and a new show kills that tween, so the tip stays if the action resumes within the
			// second. The other four tips show for 1 s and hide themselves, and a repeat within
			// that second restarts the full second.
			switch (type) {
			case TipType.FlyTime:
				Go.killAllTweensWithTarget (flyTimeTip);
				if (show) {
					updateTips (flyTimeTip, show);
				} else {
					Go.to (flyTimeTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (flyTimeTip, show);
							});
				}
				break;
			case TipType.DriftDis:
				Go.killAllTweensWithTarget (driftTip);
				if (show) {
					updateTips (driftTip, show);
				} else {
					Go.to (driftTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (driftTip, show);
							});
				}
				break;
			case TipType.PerfectNitro:
				Go.killAllTweensWithTarget (perfectNitroTip);
				updateTips (perfectNitroTip, show);
				if (show) {
					Go.to (perfectNitroTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (perfectNitroTip, false);
							});
				}
				break;
			case TipType.SafeDrive:
				Go.killAllTweensWithTarget (safeDriveTip);
				updateTips (safeDriveTip, show);
				if (show) {
					Go.to (safeDriveTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (safeDriveTip, false);
							});
				}
				break;
			case TipType.BrushPast:
				Go.killAllTweensWithTarget (brushPastTip);
				updateTips (brushPastTip, show);
				if (show) {
					Go.to (brushPastTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (brushPastTip, false);
							});
				}
				break;
			case TipType.CityBreak:
				Go.killAllTweensWithTarget (cityBreakTip);
				updateTips (cityBreakTip, show);
				if (show) {
					Go.to (cityBreakTip, 1, new GoTweenConfig ())
							.setOnCompleteHandler (c => {
								updateTips (cityBreakTip, false);
							});
				}
				break;
			}
		}
		
		public void updateFlyTime (float time)
		{
				// Rounded to one decimal place, so 2.46 shows "2.5s".
				flyTimeNum.text = Math.Round (time, 1) + "s";
		}
		
		public void updateDriftDis (float dis)
		{
				// Truncated, so 12.9 shows "12".
				driftTipNum.text = ((int)dis).ToString ();
		}

		
		/// <summary>
		/// 引导
		/// </summary>
		/// <param name="guideType">Guide type.</param>
		public void showGuide (GuideItem.GuideType guideType)
		{ 
			// Freezes time immediately; the guide step resumes through hideGuide or GuideEnd.
			pauseGame(-1f);
			
			// The control-selection step only opens the option panel. The game stays paused until
			// Tilt or Touch is clicked.
			if(guideType == GuideItem.GuideType.SelectControl) {
				baseUI.Find("Control-Option").gameObject.SetActive(true);
				guideHandL.gameObject.SetActive(false);
				guideHandR.gameObject.SetActive(false);
				return;
			}
			// In touch mode every control button is disabled, and then only the buttons this step
			// teaches are enabled. Both hands are reparented onto those buttons and centred. The
			// tip child index follows the step: 0 Direction, 1 Nitro1, 2 Nitro2, 3 Brake, 4 Drift.
			if(LocalDB.controlMode == LocalDB.ControlMode.Touch) {
				resetGuideBtn(false);

				guideHandL.gameObject.SetActive(true);
				guideHandR.gameObject.SetActive(true);

				// reset guideTips
				guideTips.Find ("Tilt").gameObject.SetActive(false);
				guideTips.Find ("Touch").gameObject.SetActive(true);

				Transform tmpTrans = null;
				switch(guideType) {
					case GuideItem.GuideType.Direction:
						tmpTrans = ctrlTouch.Find ("BtnL");
						tmpTrans.GetComponent<Button> ().interactable = true;
						// Reparenting and then zeroing anchoredPosition puts the hand at the
						// button's anchor point.
						guideHandL.SetParent(tmpTrans);
						guideHandL.anchoredPosition = Vector2.zero;
				
						tmpTrans = ctrlTouch.Find ("BtnR");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandR.SetParent(tmpTrans);
						guideHandR.anchoredPosition = Vector2.zero;

						guideTips.gameObject.SetActive(true);
						guideTips.Find ("Touch").GetChild(0).gameObject.SetActive(true);
				
						break;
					case GuideItem.GuideType.Nitro1:
					case GuideItem.GuideType.Nitro2:
						tmpTrans = ctrlTouch.Find ("BtnNitroL");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandL.SetParent(tmpTrans);
						guideHandL.anchoredPosition = Vector2.zero;

						tmpTrans = ctrlTouch.Find ("BtnNitroR");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandR.SetParent(tmpTrans);
						guideHandR.anchoredPosition = Vector2.zero;

						guideTips.gameObject.SetActive(true);

						if(guideType == GuideItem.GuideType.Nitro1) {
							guideTips.Find ("Touch").GetChild(1).gameObject.SetActive(true);
						} else {
							guideTips.Find ("Touch").GetChild(2).gameObject.SetActive(true);
						}
										
								
						break;
					case GuideItem.GuideType.Brake:
						tmpTrans = ctrlTouch.Find ("BtnBrakeL");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandL.SetParent(tmpTrans);
						guideHandL.anchoredPosition = Vector2.zero;

						tmpTrans = ctrlTouch.Find ("BtnBrakeR");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandR.SetParent(tmpTrans);
						guideHandR.anchoredPosition = Vector2.zero;

						guideTips.gameObject.SetActive(true);
						guideTips.Find ("Touch").GetChild(3).gameObject.SetActive(true);
						
						break;
					case GuideItem.GuideType.Drift:
						tmpTrans = ctrlTouch.Find ("BtnL");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandL.SetParent(tmpTrans);
						guideHandL.anchoredPosition = Vector2.zero;
				
						tmpTrans = ctrlTouch.Find ("BtnBrakeR");
						tmpTrans.GetComponent<Button> ().interactable = true;
						guideHandR.SetParent(tmpTrans);
						guideHandR.anchoredPosition = Vector2.zero;

						guideTips.gameObject.SetActive(true);
						guideTips.Find ("Touch").GetChild(4).gameObject.SetActive(true);
				
						break;
					// Ends forced guiding, resumes, re-enables every control and runs the finish
					// sequence through gameOver.
					case GuideItem.GuideType.GuideEnd:
						GuideItem.forceGuiding = false;
						resumeGame();
						resetGuideBtn(true);
						gameOver();
						break;
				}
			} else {
				// Tilt mode uses the same tip indices, but both hands are hidden first. Direction
				// shows no hand; the nitro steps point only at the left nitro button, and brake
				// and drift only at the right brake button.
				resetGuideBtn(false);
				
				guideHandL.gameObject.SetActive(false);
				guideHandR.gameObject.SetActive(false);
				
				// reset guideTips
				guideTips.Find ("Tilt").gameObject.SetActive(true);
				guideTips.Find ("Touch").gameObject.SetActive(false);
				Transform tmpTrans = null;
				switch(guideType) {
				case GuideItem.GuideType.Direction:
					guideTips.gameObject.SetActive(true);
					guideTips.Find ("Tilt").GetChild(0).gameObject.SetActive(true);
					break;
				case GuideItem.GuideType.Nitro1:
					guideTips.gameObject.SetActive(true);
					guideTips.Find ("Tilt").GetChild(1).gameObject.SetActive(true);

					tmpTrans = ctrlTilt.Find ("BtnNitroL");
					tmpTrans.GetComponent<Button> ().interactable = true;
					guideHandL.gameObject.SetActive(true);
					guideHandL.SetParent(tmpTrans);
					guideHandL.anchoredPosition = Vector2.zero;
					break;
				case GuideItem.GuideType.Nitro2:
					guideTips.gameObject.SetActive(true);
					guideTips.Find ("Tilt").GetChild(2).gameObject.SetActive(true);

					tmpTrans = ctrlTilt.Find ("BtnNitroL");
					tmpTrans.GetComponent<Button> ().interactable = true;
					guideHandL.gameObject.SetActive(true);
					guideHandL.SetParent(tmpTrans);
					guideHandL.anchoredPosition = Vector2.zero;
					break;
				case GuideItem.GuideType.Brake:
					guideTips.gameObject.SetActive(true);
					guideTips.Find ("Tilt").GetChild(3).gameObject.SetActive(true);
					
					tmpTrans = ctrlTilt.Find ("BtnBrakeR");
					tmpTrans.GetComponent<Button> ().interactable = true;
					guideHandR.gameObject.SetActive(true);
					guideHandR.SetParent(tmpTrans);
					guideHandR.anchoredPosition = Vector2.zero;
					break;
				case GuideItem.GuideType.Drift:
					guideTips.gameObject.SetActive(true);
					guideTips.Find ("Tilt").GetChild(4).gameObject.SetActive(true);
					
					tmpTrans = ctrlTilt.Find ("BtnBrakeR");
					tmpTrans.GetComponent<Button> ().interactable = true;
					guideHandR.gameObject.SetActive(true);
					guideHandR.SetParent(tmpTrans);
					guideHandR.anchoredPosition = Vector2.zero;
					break;
				case GuideItem.GuideType.GuideEnd:
					GuideItem.forceGuiding = false;
					resumeGame();
					resetGuideBtn(true);
					gameOver();
					break;
				}
			}

		}
		
		
		/// <summary>
		/// 隐藏引导
		/// </summary>
		public void hideGuide ()
		{			
			resumeGame ();

			// hide guide hand
			guideHandL.gameObject.SetActive(false);
			guideHandR.gameObject.SetActive(false);
			// hide all guide tips
			guideTips.gameObject.SetActive(false);
			Transform _guideTouch = null;
			for(int i = guideTips.childCount - 1; i >= 0; --i) {
				guideTips.GetChild(i).gameObject.SetActive(false);
				_guideTouch = guideTips.GetChild(i);
				for(int j = _guideTouch.childCount - 1; j >= 0; --j) {
					_guideTouch.GetChild (j).gameObject.SetActive(false);
				}
			}

			// The control-selection step returns here, leaving curGuideType as SelectControl.
			if(GuideItem.curGuideType == GuideItem.GuideType.SelectControl) return;
			
			if(LocalDB.controlMode == LocalDB.ControlMode.Touch) {
				switch(GuideItem.curGuideType) {
					case GuideItem.GuideType.Drift:
						resetGuideBtn(true);
						break;
					case GuideItem.GuideType.Direction:
						resetGuideBtn(false);
						ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
						break;
					case GuideItem.GuideType.Nitro1:
						resetGuideBtn(false);
						ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
						break;
					case GuideItem.GuideType.Nitro2:
						resetGuideBtn(false);
						ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnNitroR").GetComponent<Button> ().interactable = true;
						
						break;
					case GuideItem.GuideType.Brake:
						resetGuideBtn(false);
						ctrlTouch.Find ("BtnL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnR").GetComponent<Button> ().interactable = true;
					
						ctrlTouch.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
						ctrlTouch.Find ("BtnNitroR").GetComponent<Button> ().interactable = true;
					
						ctrlTouch.Find ("BtnBrakeL").GetComponent<Button> ().interactable = false;
						ctrlTouch.Find ("BtnBrakeR").GetComponent<Button> ().interactable = false;
						break;
					}
				} else {
					switch(GuideItem.curGuideType) {
					case GuideItem.GuideType.Nitro1:
						resetGuideBtn(false);
						break;
					case GuideItem.GuideType.Nitro2:
						resetGuideBtn(false);
						ctrlTilt.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
						break;
					case GuideItem.GuideType.Brake:
						resetGuideBtn(false);
						ctrlTilt.Find ("BtnNitroL").GetComponent<Button> ().interactable = true;
						break;
					case GuideItem.GuideType.Drift:
						resetGuideBtn(true);
						break;
					
					}
				}

				
				// Clears the current step so a later hideGuide without a new step changes no
				// buttons.
				GuideItem.curGuideType = GuideItem.GuideType.Null;
		}
	
		/// <summary>
		/// 引导期间将获得游戏控件全部禁用
		/// </summary>
		/// <param name="show">If set to <c>true</c> show.</param>
		public void resetGuideBtn (bool show)
		{
				Button _temp = null;
				if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
						for (int i = ctrlTouch.childCount - 1; i >= 0; --i) {
								_temp = ctrlTouch.GetChild (i).GetComponent<Button> ();
								if (_temp != null)
										_temp.interactable = show;
						}
				} else {
						for (int i = ctrlTilt.childCount - 1; i >= 0; --i) {
								_temp = ctrlTilt.GetChild (i).GetComponent<Button> ();
								if (_temp != null)
										_temp.interactable = show;
						}
				}
		}
		
		/// <summary>
		/// 比赛结束以后的动画
		/// </summary>
		public void gameOver ()
		{
				// Runs once per level load. Both the guide end and the race end call it.
				if (levelComplete)
						return;
				levelComplete = true;
				baseUI.gameObject.SetActive (false);
				RaceScene.instance.hideMapCam ();
				XCarCamera.instance.showCompleteFx ();
				// 4 stands for "no podium" and stays if no time-trial threshold is met.
				int _rank = 4;
				float[] _timeStar = XGlobal.instance.curCfgMatch.timeStar;
				if (XGlobal.instance.curCfgMatch.type == XGameConfigs.MatchType.TimeTrail) {
						float _totalTime = RaceScene.instance.playerCarEngine.totalRunTime;
						// Scans thresholds from the last entry. The first i with total ≤
						// timeStar[i] gives rank Length - i. With timeStar {90, 80, 70} and a time
						// of 75, i = 2 fails and i = 1 passes, so the rank is 2.
						for (int i = _timeStar.Length - 1; i >= 0; --i) {
								if (_totalTime <= _timeStar [i]) {
										_rank = _timeStar.Length - i;		
										break;
								}
						}
				} else {
						_rank = RaceScene.instance.playerCarEngine.rankIdx;
				}
				// Ranks 1 to 3 get the win sound, and anything else the lose sound.
				if (_rank <= 3) {
						AudioPlayer.instance.playSound (XGlobal.GameSound.sfx_finish_win.ToString ());
				} else {
						AudioPlayer.instance.playSound (XGlobal.GameSound.sfx_finish_lose.ToString ());
				}
				// Drops the player out of drift and nitro before the finish flash.
				RaceScene.instance.playerCarEngine.SetState (XCarController.CarState.Run);
				RaceScene.instance.playerCarEngine.setNitroState (XCarController.NosState.None, false);
				showWhiteBgMask (0.5f, 0.3f, null, 0, 0.3f, () => {
						// If the player finishes driving the wrong way, the warning is hidden and
						// the car is reset before the rating dialog shows.
						if (RaceScene.instance.reverseDir) {
							updateReverseState (false);
							RaceScene.instance.playerCarEngine.resetCar (true, 0.5f, 15, XcarAniState.Empty);
						}
						MsgFacade.sendMsg (MsgFacade.MsgType.ShowRatingDlg, null, null);
						// Player input is disabled, and the XAICar component on the same object
						// takes over as the car's controller.
						RaceScene.instance.playerCarEngine.car.enabled = false;
						XAICar _aiCar = RaceScene.instance.playerCarEngine.trans.GetComponent<XAICar> ();
						RaceScene.instance.playerCarEngine.car = _aiCar;
						_aiCar.activeAI ();
				});
		}
		
		public void showEliminationTip (int rankIdx)
		{
				string tips = "Eliminated";
				// 2 gets "2nd", 3 gets "3rd", and every other value gets "th". The tip shows for 1
				// s.
				if (rankIdx == 2) {
						tips = "2nd  " + tips;
				} else if (rankIdx == 3) {
						tips = "3rd  " + tips;
				} else {
						tips = rankIdx + "th  " + tips;
				}
				eliminationTipObj.transform.Find ("Tip/Lab").GetComponent<Text> ().text = tips;
				eliminationTipObj.SetActive (true);
				StartCoroutine (DelayInvoke.start (() => {
						eliminationTipObj.SetActive (false);
				}, 1));
		}
		
		void updateNums ()
		{
				// Reads gold and diamonds from LocalDB into the money panel. Both labels sit under
				// the BG-diamond child.
				moneyPanel.Find ("BG-diamond/Lab-Money").GetComponent<Text> ().text = (LocalDB.gold - -928746).ToString ();
				moneyPanel.Find ("BG-diamond/Lab-Diamond").GetComponent<Text> ().text = (LocalDB.diamond - -928746).ToString ();
		}
		/// <summary>
		/// 支付成功
		/// </summary>
		/// <param name="billingId">Billing id.</param>
		private void paySuccess (int billingId)
		{
				// Ids 1–6 add fixed diamond amounts, and 77 and 88 raise the VIP level by one and
				// add that level's bonus diamonds. 7 unlocks one gift car and 8 unlocks three.
				// Other ids change no balance.
				switch (billingId) {
				case 1:
						LocalDB.updateDiamond (40);
						break;
				case 4:
						LocalDB.updateDiamond (350);
						break;
				case 6:
						LocalDB.updateDiamond (1000);
						break;
				case 2:
						LocalDB.updateDiamond (100);
						break;
				case 5:
						LocalDB.updateDiamond (650);
						break;
				case 3:
						LocalDB.updateDiamond (220);
						break;
				case 77:
				case 88:
						LocalDB.updateVipLevel (LocalDB.vipLv + 1);
						// vipSet is indexed with LocalDB.vipLv as read after updateVipLevel has
						// run.
						LocalDB.updateDiamond (XGlobal.instance.vipSet [LocalDB.vipLv].extraGetDiamond);
						break;
				case 7:
						LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift1Name, true);
						break;
				case 8:
						LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [0], true);
						LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [1], true);
						LocalDB.updateCarUnlocked (-1, XGlobal.XReadOnly.CarGift2Name [2], true);
						break;
				}
				// Every non-negative id, including those not listed above, sets the free-ad flag.
				if (billingId >= 0) {
						LocalDB.updateFreeAd (true);
				}
				updateNums ();
				// Refreshes the balances and reports the id as a success event.
				RiseSdk.Instance.TrackEvent ("SuccessBilling", "BillingId", billingId.ToString (), 0);
		}
		private void payFailed (int billingId)
		{
				// After 0.2 s, compares the current diamond count, adjusted by the same constant
				// as updateNums, with XGlobal.beforeBillingDiamond. If it rose despite the
				// failure, the increase is reported under an id-specific event name. Otherwise a
				// plain failure with the id is reported.
				DelayInvoke.delayDo (() => {
						if (LocalDB.diamond - -928746 > XGlobal.beforeBillingDiamond) {
								RiseSdk.Instance.TrackEvent ("FailedBilling", "BillingId_" + billingId + "_DiamondAbnormal", (LocalDB.diamond - -928746 - XGlobal.beforeBillingDiamond).ToString (), 0);
						} else {
								RiseSdk.Instance.TrackEvent ("FailedBilling", "BillingId", billingId.ToString (), 0);
						}
				}, 0.2f);
		}
		
		public void setCountDown (string num, bool show)
		{
				// num must match a child of the countdown object ("3", "2", "1" or "GO");
				// otherwise Find returns null and this line throws.
				countDown.Find (num).gameObject.SetActive (show);
		}
		
		public void showCompleteFx (Transform[] completeFx)
		{
				// Does nothing when the UI camera has no FxPos child.
				Transform _fxsParent = uiCamTrans.Find ("FxPos");
				if (_fxsParent == null) {
						return;
				}
				_fxsParent.gameObject.SetActive (true);
				GameObject _fx = null;

		// Spawns one effect at each child of FxPos, picking the prefab at a random index in [0,
		// Length).
		for (int i = _fxsParent.childCount - 1; i >= 0; --i) {
						_fx = XUtils.Tools.Instantiate (completeFx [UnityEngine.Random.Range (0, completeFx.Length)].gameObject, _fxsParent.GetChild (i), Vector3.zero);
						_fx.SetActive (true);
				}
		}
		
		public void updateCarCtrl ()
		{
				// Touch binds the left brake and left nitro buttons as the car's inputs. Tilt
				// binds the steering objects as XCarInput components, plus the right brake and the
				// left nitro. Either way, the nitro input is reset after rebinding.
				if (LocalDB.controlMode == LocalDB.ControlMode.Touch) {
						ctrlTouch.gameObject.SetActive (true);
						ctrlTilt.gameObject.SetActive (false);
						if (RaceScene.instance.playerCarEngine != null) {
								RaceScene.instance.playerCarEngine.inputSteerL = ctrlTouch.Find ("BtnL").GetComponent<XCarButtonInput> ();
								RaceScene.instance.playerCarEngine.inputSteerR = ctrlTouch.Find ("BtnR").GetComponent<XCarButtonInput> ();
								RaceScene.instance.playerCarEngine.inputBrake = ctrlTouch.Find ("BtnBrakeL").GetComponent<XCarButtonInput> ();
								RaceScene.instance.playerCarEngine.inputNitro = ctrlTouch.Find ("BtnNitroL").GetComponent<XCarButtonInput> ();
						}
				} else {
						ctrlTouch.gameObject.SetActive (false);
						ctrlTilt.gameObject.SetActive (true);
						RaceScene.instance.playerCarEngine.inputSteerL = ctrlTilt.Find ("BtnL").GetComponent<XCarInput> ();
						RaceScene.instance.playerCarEngine.inputSteerR = ctrlTilt.Find ("BtnR").GetComponent<XCarInput> ();
						RaceScene.instance.playerCarEngine.inputBrake = ctrlTilt.Find ("BtnBrakeR").GetComponent<XCarButtonInput> ();
						RaceScene.instance.playerCarEngine.inputNitro = ctrlTilt.Find ("BtnNitroL").GetComponent<XCarButtonInput> ();
				}
				RaceScene.instance.playerCarEngine.resetInputNitro ();
		}

		public void UpdateAimingUI (Transform target)
		{
			
		}

		public GameObject UI_PropGet;

		/// <summary>
		/// S uses the first active prop button in the order Rocket, Magnet, Dynamite, Bomb,
		/// SpeedUp, and only one per key press.
		/// </summary>
		void keyProp()
		{ 
			if(Input.GetKeyDown(KeyCode.S))
			{
			
				if (instance.transform.Find ("BaseUI/PropBtn/Rocket").gameObject.activeSelf)
				{
					Btn_Rocket ();   
					return;
				}
				if (instance.transform.Find ("BaseUI/PropBtn/Magnet").gameObject.activeSelf)
				{

					Btn_Magnet ();
					return;
				}
				if (instance.transform.Find ("BaseUI/PropBtn/Dynamite").gameObject.activeSelf)
				{
					Btn_Dynamite ();
					return;
				}
				if (instance.transform.Find ("BaseUI/PropBtn/Bomb").gameObject.activeSelf)
				{	
				
					Btn_Bomb ();
					return;
				}
				if (instance.transform.Find ("BaseUI/PropBtn/SpeedUp").gameObject.activeSelf)
				{	
					
					Btn_SpeedUp ();
					return;
				}
			}
		}
		public void Btn_Rocket ()
		{
				
				
				// Fires the prop through the car's PropOfCar, hides the button, and sets StopAim
				// on the Aiming component under the car.
				RaceScene.instance.playerCarEngine.trans.GetComponent<PropOfCar> ().UseProp (PropType.Rocket);
				instance.transform.Find ("BaseUI/PropBtn/Rocket").gameObject.SetActive (false);

			RaceScene.instance.playerCarEngine.trans.Find ("Self/rc/PropRsy/PropRsy").GetComponent<Aiming> ().StopAim=true;

		}

		public void Btn_Magnet ()
		{
				RaceScene.instance.playerCarEngine.trans.GetComponent<PropOfCar> ().UseProp (PropType.Magnet);
				instance.transform.Find ("BaseUI/PropBtn/Magnet").gameObject.SetActive (false);
			RaceScene.instance.playerCarEngine.trans.Find ("Self/rc/PropRsy/PropRsy").GetComponent<Aiming> ().StopAim=true;
		}

		public void Btn_SpeedUp ()
		{
			// The speed boost is handled here, not through PropOfCar.
			SpeeUpbyItemEnter(RaceScene.instance.playerCarEngine);
			instance.transform.Find ("BaseUI/PropBtn/SpeedUp").gameObject.SetActive (false);
		}

		public void Btn_Dynamite ()
		{
			PropManager.Instance.DynamiteSoundEf.Play ();
			instance.transform.Find ("BaseUI/PropBtn/Dynamite").gameObject.SetActive (false);

			RaceScene.instance.playerCarEngine.trans.Find ("Self/rc/Dynamite Red_vfx").gameObject.SetActive (true);
			DelayInvoke.delayDo (() => {
				RaceScene.instance.playerCarEngine.trans.Find ("Self/rc/Dynamite Red_vfx").gameObject.SetActive (false);
				
			}, 2f);
			// Loops over one fewer entries than rankedCarsTargetDis has, indexing aiCarList, so
			// aiCarList needs at least that many cars.
			int n = RaceScene.instance.rankedCarsTargetDis.Length - 1;
		
			for (int i = 0; i < n; i++) {
				// Compares squared distance, so DynamiteRedRange is a squared radius; for example,
				// 100 covers cars within 10 units. Each car in range is reset with a spin
				// animation.
				if ((RaceScene.instance.aiCarList [i].transform.position - RaceScene.instance.playerCarEngine.transform.position).sqrMagnitude < PropManager.Instance.DynamiteRedRange) {
					RaceScene.instance.aiCarList [i].resetCar (true, 0.5f, 15, XcarAniState.XcarRotate);
					RaceScene.instance.aiCarList [i].ShoWEtc ();
				}
			}
		}

				public void Btn_Bomb ()
				{ 
						PropManager.Instance.BomoClockSoundEf.Play ();
						// Plays the bomb clock sound, fires the prop and hides its button.
						RaceScene.instance.playerCarEngine.trans.GetComponent<PropOfCar> ().UseProp (PropType.Bomb);
						instance.transform.Find ("BaseUI/PropBtn/Bomb").gameObject.SetActive (false);
				}


		private void SpeeUpbyItemEnter(XCarController car)
		{
			// A new pickup stops the earlier restore coroutine, so the free-nitro window restarts
			// from zero.
			if (speedUpCoroutine != null) {
				StopCoroutine (speedUpCoroutine);
			}
			speedUpCoroutine = StartCoroutine (SpeedUpItemDelayTimeWait (car));
			// Nitro costs nothing until the coroutine restores them after SpeedupTime seconds.
			car.nitro1Consume = 0;
			car.nitro2Consume = 0;
			// Advances nitro one step: None becomes Step1 and ends any drift, and Step1 becomes
			// Step2. Step2 stays as it is.
			if (car.nitroState == XCarController.NosState.None) {
				car.setNitroState (XCarController.NosState.Step1,false);
				if (car.state == XCarController.CarState.Drift || car.state == XCarController.CarState.DriftOver) {
					car.SetState (XCarController.CarState.Run);
				}
			} else if (car.nitroState == XCarController.NosState.Step1) {
				car.setNitroState (XCarController.NosState.Step2,false);
			}
			car.checkNitroAcc ();
		}
		IEnumerator SpeedUpItemDelayTimeWait(XCarController car){
			yield return new WaitForSeconds (PropManager.Instance.SpeedupTime);
			// Restores consumption to fixed values of 10 and 20, not to whatever the car had
			// before the pickup.
			car.nitro1Consume = 10;
			car.nitro2Consume = 20;
		}
		public void updateAimingCar (Vector3 pos)
		{
				// Uses the same lift and viewport-to-canvas mapping as updateFrontCarTip, applied
				// to AimingTip.
				pos.y += 1.5f;
				Vector2 viewPos = Camera.main.WorldToViewportPoint (pos);
				Vector2 anchorPos = new Vector2 (viewPos.x * canvasTrans.sizeDelta.x - canvasTrans.sizeDelta.x * 0.5f, viewPos.y * canvasTrans.sizeDelta.y - canvasTrans.sizeDelta.y * 0.5f);
				AimingTip.anchoredPosition = anchorPos;
	
		}
		#region UI
		public RectTransform AimingTip;
		#endregion
	}
