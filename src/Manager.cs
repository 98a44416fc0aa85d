/*
 * Runs one round of a three-lane tapping game: rows of item backgrounds fall toward a click row,
 * and the player must tap the lane that the last tapped item points to. Awake loads prefabs and
 * buttons once, and OnEnable resets the round and lays out a start item plus five rows. Update
 * turns each mouse press and release into a 2D raycast and sends a judged tap to Pass or Miss.
 * Pass advances the board with Move_Row or Move_Column, which shift existingItemList entries down,
 * park the passed ones in rollbackList and spawn new items from a pool that grows with the score.
 * Miss undoes the last move with RollBack_* tweens, then either offers a relive that plays them
 * backwards or slides the board away and drops the menu buttons in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Manager : MonoBehaviour
{
    /// <summary>
    /// Parent of every spawned item and the start item; ClearItemContainer destroys all of its
    /// children.
    /// </summary>
    private Transform itemContainer;
    /// <summary>
    /// The three lane background sprites; OnEnable tints them with the chosen lane colors and
    /// SetFlashTrack pulses their alpha in guide mode.
    /// </summary>
    private SpriteRenderer leftSprite;
    private SpriteRenderer middleSprite;
    private SpriteRenderer rightSprite;

    /// <summary>
    /// World y where the start item and the current tappable row settle; menu buttons also drop to
    /// this height.
    /// </summary>
    private const float clickPosy = -10;
    /// <summary>
    /// Left lane x; the middle lane is 0 and the right lane is -startPosx, so the lanes sit at -4,
    /// 0 and 4.
    /// </summary>
    private const float startPosx = -4;
    /// <summary>
    /// Vertical step between the tappable row and the row above it; gapPosy_1 is the step between
    /// the rows further up.
    /// </summary>
    private const float gapPosy_0 = 5;
    private const float gapPosy_1 = 4;
    /// <summary>
    /// Lane tags put on item backgrounds; "Forbid" is a tag on item prefabs meaning any lane except
    /// the marked color is a valid next tap.
    /// </summary>
    private const string tag_left = "Left";
    private const string tag_middle = "Middle";
    private const string tag_right = "Right";
    private const string tag_forbid = "Forbid";

    /// <summary>
    /// Lane tag of the background that held a Forbid item; Pass sets it and otherwise clears it to
    /// null.
    /// </summary>
    private string forbidColorTag = null;
    /// <summary>
    /// Spawn height for new rows; OnEnable sets it to 11.
    /// </summary>
    private float createPosy;
    private GameObject itemBg;
    private GameObject startItem;
    private GameObject _startItem;
    /// <summary>
    /// Item prefab pools loaded from the Lv_1..Lv_5 resource folders; LevelControl mixes more of
    /// them in as the score rises.
    /// </summary>
    private Object[] lv_1;
    private Object[] lv_2;
    private Object[] lv_3;
    private Object[] lv_4;
    private Object[] lv_5;
    /// <summary>
    /// Background of the last tap that passed; CreateItem_Column spawns in its lane and Miss
    /// flashes it.
    /// </summary>
    private Transform lastClickItemBg = null;
    /// <summary>
    /// Background of the tap being judged, set before Pass or Miss runs; Move_Column finds the lane
    /// to advance by locating it in existingItemList.
    /// </summary>
    private Transform curClickItemBg = null;
    /// <summary>
    /// Tag the next tap must match: null before the first tap, then a lane tag or "Forbid" taken
    /// from the last passed item.
    /// </summary>
    private string nextClickTag = null;
    private int score = 0;
    public bool gameOver;
    public bool pause;
    /// <summary>
    /// Survival mode counts down only after the first tap sets this; Battle mode counts down from
    /// the start.
    /// </summary>
    private bool startTimer = false;
    /// <summary>
    /// Seconds left for the next tap; ReduceTime refills it to reflectTimeCur after each pass.
    /// </summary>
    private float timer;
    private float receiveTime;
    /// <summary>
    /// Allowed range for reflectTimeCur, in seconds.
    /// </summary>
    private float reflectTimeMax = 8f;
    private float reflectTimeMin = 2.5f;
    private float reflectTimeCur;
    private float receiveReflectTimeCur;
    /// <summary>
    /// Pass uses score % 60 against this: values below 30 advance by rows, 30 to 59 by columns.
    /// </summary>
    private const int normalScore = 30;
    private const int difficultScore = 50;
    private GameObject backBtn;
    private GameObject menuBtn;
    private GameObject restartBtn;
    private GameObject HelixJumpBallBtn;
    private GameObject GalaxyEscapeBtn;
    /// <summary>
    /// Layout used by the last move; it decides which rollback runs on a miss and how much of
    /// rollbackList the next move destroys.
    /// </summary>
    private MoveType moveType;
    /// <summary>
    /// Row counter for guide mode; GuideLevelControl picks the item pool from it and increments it
    /// after each row.
    /// </summary>
    private int guideInsRow;
    private GameObject guideMark;
    /// <summary>
    /// Seconds since the last scoring tap; ClickItemMusic keeps the streak going when it is under
    /// 1.3.
    /// </summary>
    private float clickGapTimer = 0f;
    private int straightClick;
    /// <summary>
    /// Set once a relive has been granted, so Miss offers at most one relive per round.
    /// </summary>
    public bool isGetAdsRelive = false;
    /// <summary>
    /// Stored across frames: hitDown from the press frame is compared with hitUp on the release
    /// frame.
    /// </summary>
    private RaycastHit2D hitDown, hitUp;
    private Vector3 scaleOrginal = new Vector3(1f, 1f, 1f);
    private Vector3 scaleMax = new Vector3(1.2F, 1.2F, 1.0F);
    /// <summary>
    /// Items that just left the playing rows; the next move destroys them and a miss tweens them
    /// back up.
    /// </summary>
    private List<Transform> rollbackList = new List<Transform>();
    /// <summary>
    /// Items still on the board; after CreateItem_Row each group of three consecutive entries is
    /// one row ordered left, middle, right.
    /// </summary>
    private List<Transform> existingItemList = new List<Transform>();
    /// <summary>
    /// Miss-flash tweens kept with auto-kill off so Relive can Rewind them to the original color
    /// and scale.
    /// </summary>
    private Tweener curClickItemBgSpriteTweener;
    private Tweener lastClickItemBgSpriteTweener;
    private Tweener curClickItemBgTweener;
    /// <summary>
    /// Amount a pressed object shrinks by on press and grows back by on release.
    /// </summary>
    private Vector3 scaleSize = new Vector3(0.1f, 0.1f);
    /// <summary>
    /// Rollback tweens from the last miss, kept alive so Relive can play them backwards and restore
    /// the board.
    /// </summary>
    private List<Tweener> rollbackTweenerList = new List<Tweener>();
    /// <summary>
    /// Lane highlight tweens in guide mode; SetFlashTrack keeps one, or up to two for a Forbid
    /// target.
    /// </summary>
    private List<Tweener> flashTrackList = new List<Tweener>();
    /// <summary>
    /// Item pool cached for the current score band; set to null at the band's last score so the
    /// next call builds the next band's pool.
    /// </summary>
    private Object[] itemObjs;
    /// <summary>
    /// Leading slice of lv_5 that is added to the pool for scores above 60.
    /// </summary>
    private Object[] tempObjs;

    /// <summary>
    /// Row advances the whole board one row per pass; Column advances only the lane that was
    /// tapped.
    /// </summary>
    private enum MoveType
    {
        Row,
        Column
    }

    /// <summary>
    /// Loads all prefabs once and instantiates the five buttons under this object; each clone gets
    /// its prefab's name so the "(Clone)" suffix is dropped and OnSpecialBtnClick can match the
    /// collider name.
    /// </summary>
    private void Awake()
    {
        itemContainer = transform.Find("itemContainer");
        leftSprite = transform.Find("spriteBg/left").GetComponent<SpriteRenderer>();
        middleSprite = transform.Find("spriteBg/middle").GetComponent<SpriteRenderer>();
        rightSprite = transform.Find("spriteBg/right").GetComponent<SpriteRenderer>();
        itemBg = Resources.Load("Prefab/itemBg", typeof(GameObject)) as GameObject;
        startItem = Resources.Load("Prefab/Item/startItem", typeof(GameObject)) as GameObject;
        lv_1 = Resources.LoadAll("Prefab/Item/Lv_1", typeof(GameObject));
        lv_2 = Resources.LoadAll("Prefab/Item/Lv_2", typeof(GameObject));
        lv_3 = Resources.LoadAll("Prefab/Item/Lv_3", typeof(GameObject));
        lv_4 = Resources.LoadAll("Prefab/Item/Lv_4", typeof(GameObject));
        lv_5 = Resources.LoadAll("Prefab/Item/Lv_5", typeof(GameObject));
        var backBtnPrefab = Resources.Load("Prefab/backBtn", typeof(GameObject));
        var menuBtnPrefab = Resources.Load("Prefab/menuBtn", typeof(GameObject));
        var restartBtnPrefab = Resources.Load("Prefab/restartBtn", typeof(GameObject));
        var helixJumpBallBtnPrefab = Resources.Load("Prefab/HelixJumpBallBtn", typeof(GameObject));
        var galaxyEscapeBtnPrefab = Resources.Load("Prefab/GalaxyEscapeBtn", typeof(GameObject));
        HelixJumpBallBtn = Instantiate(helixJumpBallBtnPrefab as GameObject, transform);
        GalaxyEscapeBtn = Instantiate(galaxyEscapeBtnPrefab as GameObject, transform);
        backBtn = Instantiate(backBtnPrefab as GameObject, transform);
        menuBtn = Instantiate(menuBtnPrefab as GameObject, transform);
        restartBtn = Instantiate(restartBtnPrefab as GameObject, transform);
        backBtn.name = backBtnPrefab.name;
        restartBtn.name = restartBtnPrefab.name;
        menuBtn.name = menuBtnPrefab.name;
        GalaxyEscapeBtn.name = galaxyEscapeBtnPrefab.name;
        HelixJumpBallBtn.name = helixJumpBallBtnPrefab.name;
    }

    /// <summary>
    /// Resets every round field and rebuilds the board; Unity calls it when the object is enabled,
    /// and the restart button calls it directly.
    /// </summary>
    public void OnEnable()
    {
        MusicManager.instance.PlayOneShot("newgame");
        guideInsRow = 0;
        score = 0;
        clickGapTimer = 0f;
        straightClick = 0;
        gameOver = false;
        pause = false;
        startTimer = false;
        reflectTimeCur = reflectTimeMax;
        receiveReflectTimeCur = reflectTimeMax;
        timer = reflectTimeCur;
        receiveTime = receiveReflectTimeCur;
        nextClickTag = null;
        forbidColorTag = null;
        lastClickItemBg = null;
        curClickItemBg = null;
        itemObjs = null;
        tempObjs = null;
        createPosy = 11f;
        MenuPanel.instance.gamePanel.UpdateScore(0);
        existingItemList.Clear();
        rollbackList.Clear();
        moveType = MoveType.Row;
        // Rewinding first puts the lane sprites back to their starting alpha before the highlight
        // tweens are dropped.
        if (flashTrackList.Count > 0)
        {
            for (int i = 0; i < flashTrackList.Count; i++)
            {
                flashTrackList[i].Rewind();
            }
            flashTrackList.Clear();
        }
        isGetAdsRelive = false;
        // Buttons wait above the spawn height (y 15, the two link buttons at 19) until
        // SpecialBtnTween drops them into view.
        backBtn.transform.position = new Vector3(-startPosx, createPosy + gapPosy_1);
        menuBtn.transform.position = new Vector3(startPosx, createPosy + gapPosy_1);
        restartBtn.transform.position = new Vector3(-startPosx, createPosy + gapPosy_1);
        HelixJumpBallBtn.transform.position = new Vector3(startPosx, createPosy + gapPosy_1 * 2);
        GalaxyEscapeBtn.transform.position = new Vector3(-startPosx, createPosy + gapPosy_1 * 2);
        backBtn.transform.localScale = scaleOrginal;
        menuBtn.transform.localScale = scaleOrginal;
        restartBtn.transform.localScale = scaleOrginal;
        backBtn.SetActive(false);
        menuBtn.SetActive(false);
        restartBtn.SetActive(false);
        GalaxyEscapeBtn.SetActive(false);
        HelixJumpBallBtn.SetActive(false);
        leftSprite.DOColor(MenuPanel.instance.selectedColor_left, 0.3f);
        middleSprite.DOColor(MenuPanel.instance.selectedColor_middle, 0.3f);
        rightSprite.DOColor(MenuPanel.instance.selectedColor_right, 0.3f);
        // Guide mode always starts on the left lane and raises the start item's sorting order by 6
        // so it draws above the unraised items.
        if (MenuPanel.instance.mode == MenuPanel.Mode.Guide)
        {
            guideMark = transform.Find("spriteBg/guideMark").gameObject;
            guideMark.SetActive(true);
            MenuPanel.instance.gamePanel.ShowGuideDes(1);
            _startItem = Instantiate(startItem, itemContainer);
            _startItem.transform.position = new Vector2(0, createPosy);
            var startItemBg = _startItem.transform.GetChild(0);
            rollbackList.Add(_startItem.transform);
            startItemBg.GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
            startItemBg.tag = tag_left;
            // The collider is turned on only when the item reaches the click row, so it can't be
            // tapped while it is still moving.
            _startItem.transform.DOMoveY(clickPosy, 0.3f).onComplete = () =>
            {
                _startItem.transform.GetComponent<BoxCollider2D>().enabled = true;
            };
            _startItem.transform.DOScale(scaleMax, 0.3f);
            var startItemSprite = _startItem.GetComponent<SpriteRenderer>();
            startItemSprite.sortingOrder += 6;
            for (int i = 0; i < _startItem.transform.childCount; i++)
            {
                var childSprite = _startItem.transform.GetChild(i).GetComponent<SpriteRenderer>();
                childSprite.sortingOrder += 6;
            }
            // The five setup rows below are made directly rather than through GuideLevelControl,
            // so guide row counting starts at 7.
            guideInsRow = 7;
            // Five rows give fifteen entries; the loop below moves only the first twelve and
            // leaves the fifth row at the spawn height of 11.
            for (int i = 0; i < 5; i++)
            {
                CreateItem_Row(lv_1);
            }
            for (int i = 0; i < existingItemList.Count; i++)
            {
                // Rows land 4 apart: row 0 at -(5+0) = -5, row 1 at -(5-4) = -1, row 2 at 8-5 = 3,
                // row 3 at 12-5 = 7, with the start item 5 below row 0 at -10.
                if (i < 3)
                {
                    existingItemList[i].DOMoveY(-(gapPosy_0 + 0), 0.3f);
                }
                else if (i < 6)
                {
                    existingItemList[i].DOMoveY(-(gapPosy_0 - gapPosy_1), 0.3f);
                }
                else if (i < 9)
                {
                    existingItemList[i].DOMoveY(gapPosy_1 * 2 - gapPosy_0, 0.3f);
                }
                else if (i < 12)
                {
                    existingItemList[i].DOMoveY(gapPosy_1 * 3 - gapPosy_0, 0.3f);
                }
            }
        }
        else
        {
            if (guideMark != null && guideMark.activeSelf)
            {
                guideMark.SetActive(false);
            }
            _startItem = Instantiate(startItem, itemContainer);
            _startItem.transform.position = new Vector2(0, createPosy);
            var startItemBg = _startItem.transform.GetChild(0);
            rollbackList.Add(_startItem.transform);
            // Random.Range with ints excludes the upper bound, so the index is 0, 1 or 2, one per
            // lane.
            var colorIndex = Random.Range(0, 3);
            switch (colorIndex)
            {
                case 0:
                    startItemBg.GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
                    startItemBg.tag = tag_left;
                    break;
                case 1:
                    startItemBg.GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_middle;
                    startItemBg.tag = tag_middle;
                    break;
                case 2:
                    startItemBg.GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_right;
                    startItemBg.tag = tag_right;
                    break;
            }
            _startItem.transform.DOMoveY(clickPosy, 0.3f).onComplete = () =>
            {
                _startItem.transform.GetComponent<BoxCollider2D>().enabled = true;
            };
            _startItem.transform.DOScale(scaleMax, 0.3f);
            for (int i = 0; i < 5; i++)
            {
                CreateItem_Row(lv_1);
            }
            for (int i = 0; i < existingItemList.Count; i++)
            {
                if (i < 3)
                {
                    existingItemList[i].DOMoveY(-(gapPosy_0 + 0), 0.3f);
                }
                else if (i < 6)
                {
                    existingItemList[i].DOMoveY(-(gapPosy_0 - gapPosy_1), 0.3f);
                }
                else if (i < 9)
                {
                    existingItemList[i].DOMoveY(gapPosy_1 * 2 - gapPosy_0, 0.3f);
                }
                else if (i < 12)
                {
                    existingItemList[i].DOMoveY(gapPosy_1 * 3 - gapPosy_0, 0.3f);
                }
            }
        }
    }

    /// <summary>
    /// Drives the countdown and the tap input; a tap is judged on mouse release.
    /// </summary>
    private void Update()
    {
        // While the round is over or paused, the only input handled is a release on a button,
        // matched by its collider name.
        if (gameOver || pause)
        {
            if (Input.GetMouseButtonUp(0))
            {
                RaycastHit2D hitDown = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
                if (hitDown.collider != null)
                {
                    OnSpecialBtnClick(hitDown.collider.name);
                }
            }
            return;
        }
        // In Survival the clock starts with the first tap; in Battle it runs as soon as the round
        // is enabled.
        if ((startTimer && MenuPanel.instance.mode == MenuPanel.Mode.Survival)
            || MenuPanel.instance.mode == MenuPanel.Mode.Battle)
        {
            timer -= Time.deltaTime;
            // A timeout sets gameOver before Miss, so input stops even in Battle, where Miss only
            // sends a message.
            if (timer <= 0)
            {
                gameOver = true;
                Miss();
            }
            MenuPanel.instance.gamePanel.UpdateSliderLeft(timer, reflectTimeCur);
            if (MenuPanel.instance.mode == MenuPanel.Mode.Survival)
            {
                MenuPanel.instance.gamePanel.UpdateSliderRight(timer, reflectTimeCur);
            }
            else if (MenuPanel.instance.mode == MenuPanel.Mode.Battle)
            {
                // In Battle the remaining time and its current maximum are sent as a
                // comma-separated string every frame.
                MyNetwork.instance.ClientSend(timer + "," + reflectTimeCur);
            }
        }
        clickGapTimer += Time.deltaTime;
        if (Input.GetMouseButtonDown(0))
        {
            // The press result is kept in the field so the release frame can undo the shrink and
            // compare the tags.
            hitDown = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hitDown.collider != null)
            {
                // Pressed objects shrink by 0.1 and grow back by the same amount on release, which
                // returns them to their scale.
                hitDown.collider.transform.DOScale(hitDown.collider.transform.localScale - scaleSize, 0.3f);
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (hitDown.collider != null)
            {
                hitDown.collider.transform.DOScale(hitDown.collider.transform.localScale + scaleSize, 0.3f);
            }
            hitUp = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            // A tap counts only when press and release both hit colliders with the same tag, so a
            // drag from one lane to another is ignored.
            if (hitUp.collider != null && hitDown.collider != null)
            {
                if (hitUp.collider.tag != hitDown.collider.tag)
                {
                    return;
                }
                curClickItemBg = hitUp.transform;
                // The first judged tap takes its target lane from child 0 of the tapped object
                // (the start item's tinted background), drops the start item by 5 and advances the
                // rows through FirstMove.
                if (string.IsNullOrEmpty(nextClickTag))
                {
                    ClickItemMusic();
                    lastClickItemBg = hitUp.transform;
                    startTimer = true;
                    nextClickTag = hitUp.transform.GetChild(0).tag;
                    _startItem.transform.DOMoveY(_startItem.transform.position.y - gapPosy_0, 0.3f);
                    FirstMove();
                    if (MenuPanel.instance.mode == MenuPanel.Mode.Battle)
                    {
                        ReduceTime();
                    }
                }
                else if (hitUp.transform.CompareTag(nextClickTag))
                {
                    Pass();
                }
                else if (nextClickTag == tag_forbid)
                {
                    // With a Forbid target, any lane other than the one that held the Forbid item
                    // passes.
                    if (hitUp.collider.tag != forbidColorTag)
                    {
                        Pass();
                    }
                    else
                    {
                        Miss();
                    }
                }
                else
                {
                    Miss();
                }
            }
        }
    }

    /// <summary>
    /// Builds a streak from taps less than 1.3 s apart: streaks 1 to 7 play click1..click7, 8 to 11
    /// play named cheers, and 12 or more repeat the last cheer.
    /// </summary>
    private void ClickItemMusic()
    {
        if (clickGapTimer < 1.3f)
        {
            straightClick++;
            if (straightClick <= 7)
            {
                MusicManager.instance.PlayOneShot("click" + straightClick);
            }
            else if (straightClick == 8)
            {
                MusicManager.instance.PlayOneShot("good");
            }
            else if (straightClick == 9)
            {
                MusicManager.instance.PlayOneShot("great");
            }
            else if (straightClick == 10)
            {
                MusicManager.instance.PlayOneShot("perfect");
            }
            else if (straightClick == 11)
            {
                MusicManager.instance.PlayOneShot("amazing");
            }
            else if (straightClick >= 12)
            {
                MusicManager.instance.PlayOneShot("unbelievable");
            }
        }
        else
        {
            MusicManager.instance.PlayOneShot("click1");
            straightClick = 0;
        }
        clickGapTimer = 0f;
    }

    /// <summary>
    /// Handles a correct tap: it plays the streak sound, records the tap, reads the next target,
    /// scores, advances the board and shortens the clock.
    /// </summary>
    private void Pass()
    {
        ClickItemMusic();
        lastClickItemBg = hitUp.transform;
        // Child 1 of the tapped background is the item placed on it; its tag (a lane or "Forbid")
        // becomes the next target.
        nextClickTag = hitUp.transform.GetChild(1).tag;
        if (nextClickTag == tag_forbid)
        {
            // CreateItem_* tints a Forbid background's child 0 in its own lane color, so the
            // forbidden lane is the one that was just tapped.
            forbidColorTag = hitUp.collider.tag;
        }
        else
        {
            forbidColorTag = null;
        }
        // The score goes up before the layout is chosen: score 29 moves by rows, 30 by columns,
        // and 60 wraps to 0 and moves by rows again.
        MenuPanel.instance.gamePanel.UpdateScore(++score);
        if (MenuPanel.instance.mode == MenuPanel.Mode.Guide)
        {
            Move_Row();
        }
        else if ((score % 60) < normalScore)
        {
            Move_Row();
        }
        else
        {
            Move_Column();
        }
        ReduceTime();
    }

    /// <summary>
    /// Sets the time limit from outside; the running timer keeps its value until the next
    /// ReduceTime refills it, while the slider uses the new maximum at once.
    /// </summary>
    public void ReceiveAttacked(float timer)
    {
        this.reflectTimeCur = timer;
    }

    /// <summary>
    /// Each call cuts 0.2 s from the limit and refills the timer; from 8 s, the 28th call gives
    /// 2.4, which is clamped to 2.5.
    /// </summary>
    private void ReduceTime()
    {
        reflectTimeCur -= 0.2f;
        reflectTimeCur = Mathf.Clamp(reflectTimeCur, reflectTimeMin, reflectTimeMax);
        timer = reflectTimeCur;
        if (MenuPanel.instance.mode == MenuPanel.Mode.Battle)
        {
            // Battle mode reports the new limit as a string prefixed with "-".
            MyNetwork.instance.ClientSend("-" + timer);
        }
    }

    /// <summary>
    /// Battle mode only reports the loss and returns; otherwise the last move is undone, both
    /// clicked items flash, and either a relive is offered or the board slides away.
    /// </summary>
    private void Miss()
    {
        if (MenuPanel.instance.mode == MenuPanel.Mode.Battle)
        {
            MyNetwork.instance.ClientSend(FixMsg.GameOver);
            return;
        }

        gameOver = true;
        // The rollback must match the layout of the last move, because Row and Column fill
        // rollbackList differently.
        if (moveType == MoveType.Row)
        {
            RollBack_Row();
        }
        else
        {
            RollBack_Column();
        }
        SpriteRenderer _curClickItemBgSprite = curClickItemBg.GetComponent<SpriteRenderer>();
        SpriteRenderer _lastClickItemBgSprite = lastClickItemBg.GetComponent<SpriteRenderer>();
        // The two clicked backgrounds pulse to half alpha and the tapped item's child shrinks, all
        // looping without end; auto-kill is off so Relive can rewind them.
        curClickItemBgSpriteTweener = _curClickItemBgSprite.DOColor(new Color(_curClickItemBgSprite.color.r, _curClickItemBgSprite.color.g, _curClickItemBgSprite.color.b, 0.5f), 0.3f).SetLoops(-1, LoopType.Yoyo).SetAutoKill(false);
        lastClickItemBgSpriteTweener = _lastClickItemBgSprite.DOColor(new Color(_lastClickItemBgSprite.color.r, _lastClickItemBgSprite.color.g, _lastClickItemBgSprite.color.b, 0.5f), 0.3f).SetLoops(-1, LoopType.Yoyo).SetAutoKill(false);
        curClickItemBgTweener = curClickItemBg.GetChild(0).DOScale(new Vector3(0.95f, 0.95f), 0.3f).SetLoops(-1, LoopType.Yoyo).SetAutoKill(false);
        // A relive is offered only if an ad can be shown and none has been used this round;
        // otherwise the board slides out after 2 s.
        if (SeldeZo.instance.CouldShowAd("YOUR_REWARDED_AD_UNIT_ID") && !isGetAdsRelive)
        {
            StartCoroutine(ShowRelivePanel());
        }
        else
        {
            StartCoroutine(ItemTween(2f, 1));
        }
        // Best score is kept in PlayerPrefs and raised when beaten.
        if (PlayerPrefs.GetInt("bestScore") < score)
        {
            PlayerPrefs.SetInt("bestScore", score);
        }
    }

    /// <summary>
    /// Hides the relive panel, waits 3 s, then refills the timer, stops the flashes and plays the
    /// rollback tweens backwards to put the board back.
    /// </summary>
    public IEnumerator Relive()
    {
        MenuPanel.instance.gamePanel.relivePanel.gameObject.SetActive(false);
        yield return new WaitForSeconds(3f);
        isGetAdsRelive = true;
        timer = reflectTimeCur;
        curClickItemBgSpriteTweener.Rewind();
        lastClickItemBgSpriteTweener.Rewind();
        curClickItemBgTweener.Rewind();
        for (int i = 0; i < rollbackTweenerList.Count; i++)
        {
            rollbackTweenerList[i].PlayBackwards();
        }
        // gameOver is cleared only when the tapped background finishes growing, so Update takes no
        // taps while the board is being restored.
        curClickItemBg.DOScale(scaleMax, 0.3f).onComplete = () =>
        {
            gameOver = false;
        };
    }

    /// <summary>
    /// Slides every tracked item by 31 units (11*2 + 5 + 4) after waitTime; dir 1 moves them down
    /// and -1 moves them up.
    /// </summary>
    public IEnumerator ItemTween(float waitTime, int dir)
    {
        yield return new WaitForSeconds(waitTime);
        float _time = 0.6f;
        var distance = createPosy * 2 + gapPosy_0 + gapPosy_1;
        float _offsetPosy = distance * dir;
        for (int i = 0; i < rollbackList.Count; i++)
        {
            // Example: with dir 1 the start item at y -10 ends at -41.
            rollbackList[i].DOMoveY(rollbackList[i].position.y - _offsetPosy, _time).SetEase(Ease.InQuad);
        }
        for (int i = 0; i < existingItemList.Count; i++)
        {
            existingItemList[i].DOMoveY(existingItemList[i].position.y - _offsetPosy, _time).SetEase(Ease.InQuad);
        }
        // Buttons drop in when the board is lifted (dir below 0) or the round is over.
        if (dir < 0 || gameOver)
        {
            StartCoroutine(SpecialBtnTween(_time));
        }
    }

    /// <summary>
    /// The 2 s wait here matches the delay before the board slides out when no relive is offered.
    /// </summary>
    private IEnumerator ShowRelivePanel()
    {
        yield return new WaitForSeconds(2f);
        MenuPanel.instance.gamePanel.relivePanel.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits for the board slide to finish, then drops the buttons: back replaces restart while
    /// paused, the menu row goes to the click row, and the two link buttons go to -5.
    /// </summary>
    private IEnumerator SpecialBtnTween(float time)
    {
        yield return new WaitForSeconds(time);
        menuBtn.SetActive(true);
        restartBtn.SetActive(true);
        HelixJumpBallBtn.SetActive(true);
        GalaxyEscapeBtn.SetActive(true);
        if (pause)
        {
            backBtn.SetActive(true);
            restartBtn.SetActive(false);
        }
        else
        {
            backBtn.SetActive(false);
            restartBtn.SetActive(true);
        }
        menuBtn.transform.DOMoveY(clickPosy, time).SetEase(Ease.InQuad);
        restartBtn.transform.DOMoveY(clickPosy, time).SetEase(Ease.InQuad);
        backBtn.transform.DOMoveY(clickPosy, time).SetEase(Ease.InQuad);
        menuBtn.transform.DOScale(scaleMax, time);
        restartBtn.transform.DOScale(scaleMax, time);
        backBtn.transform.DOScale(scaleMax, time);
        HelixJumpBallBtn.transform.DOMoveY(-gapPosy_0, time).SetEase(Ease.InQuad);
        GalaxyEscapeBtn.transform.DOMoveY(-gapPosy_0, time).SetEase(Ease.InQuad);
    }

    /// <summary>
    /// Handles a release on a button; the click counter goes up for every button, and restart or
    /// menu may show an interstitial ad once the guide pref is nonzero.
    /// </summary>
    public void OnSpecialBtnClick(string btnName)
    {
        SeldeZo.instance.count++;
        if (btnName == "restartBtn" || btnName == "menuBtn")
        {
            if (PlayerPrefs.GetInt("guide") != 0)
            {
                // The ad shows when SeldeZo's timer is over 180 or three or more button clicks
                // have been counted.
                if (SeldeZo.instance.timer > 180f || SeldeZo.instance.count >= 3)
                {
                    SeldeZo.instance.ShowAds("YOUR_INTERSTITIAL_AD_UNIT_ID");
                }
            }
        }
        MusicManager.instance.PlayOneShot("clickBtn");
        switch (btnName)
        {
            // Resumes from pause: items slide down with no delay, buttons rise back to the spawn
            // height, and all five are hidden when the menu button finishes shrinking.
            case "backBtn":
                StartCoroutine(ItemTween(0f, 1));
                menuBtn.transform.DOMoveY(createPosy, 0.3f);
                backBtn.transform.DOMoveY(createPosy, 0.3f);
                restartBtn.transform.DOMoveY(createPosy, 0.3f);
                HelixJumpBallBtn.transform.DOMoveY(createPosy + gapPosy_1, 0.3f);
                GalaxyEscapeBtn.transform.DOMoveY(createPosy + gapPosy_1, 0.3f);
                backBtn.transform.DOScale(scaleOrginal, 0.3f);
                restartBtn.transform.DOScale(scaleOrginal, 0.3f);
                menuBtn.transform.DOScale(scaleOrginal, 0.3f).onComplete = () =>
                {
                    HelixJumpBallBtn.SetActive(false);
                    GalaxyEscapeBtn.SetActive(false);
                    menuBtn.SetActive(false);
                    backBtn.SetActive(false);
                    restartBtn.SetActive(false);
                };
                pause = false;
                break;
            // Clears the board and fades the game panel; the game object is disabled and the menu
            // shown only when the fade completes.
            case "menuBtn":
                ClearItemContainer();
                MenuPanel.instance.gamePanel.canvasGroup.DOFade(0f, MenuPanel.tweenTime).onComplete = () =>
                {
                    menuBtn.SetActive(false);
                    backBtn.SetActive(false);
                    restartBtn.SetActive(false);
                    gameObject.SetActive(false);
                    MenuPanel.instance.gamePanel.gameObject.SetActive(false);
                    MenuPanel.instance.ShowPanel(MenuPanel.tweenTime);
                };
                break;
            // The object stays active here, so Unity won't call OnEnable; it is called by hand
            // after the board is cleared.
            case "restartBtn":
                ClearItemContainer();
                OnEnable();
                MenuPanel.instance.gamePanel.OnEnable();
                break;
            // The store page to open depends on the app's distribution channel.
            case "HelixJumpBallBtn":
                string url = string.Empty;
                if (MenuPanel.instance.tdsdk._channel == TDSDK._Channel.GooglePlay)
                {
                    url = "https://store.example/android/jump-game";
                }
                else if (MenuPanel.instance.tdsdk._channel == TDSDK._Channel.TapTap)
                {
                    url = "https://store.example/taptap/jump-game";
                }
                Application.OpenURL(url);
                break;
            case "GalaxyEscapeBtn":
                url = string.Empty;
                if (MenuPanel.instance.tdsdk._channel == TDSDK._Channel.GooglePlay)
                {
                    url = "https://store.example/android/escape-game";
                }
                else if (MenuPanel.instance.tdsdk._channel == TDSDK._Channel.TapTap)
                {
                    url = "https://store.example/taptap/escape-game";
                }
                Application.OpenURL(url);
                break;
        }
    }

    /// <summary>
    /// Spawns one row of three backgrounds at the spawn height, at x -4, 0 and 4 with lane tags
    /// Left, Middle and Right, and puts a random pool item on each.
    /// </summary>
    private void CreateItem_Row(Object[] itemArray)
    {
        int lastIndex = -1;
        for (int i = 0; i < 3; i++)
        {
            GameObject _itemBg = Instantiate(itemBg, itemContainer);
            switch (i)
            {
                case 0:
                    _itemBg.tag = tag_left;
                    _itemBg.transform.position = new Vector2(startPosx, createPosy);
                    break;
                case 1:
                    _itemBg.tag = tag_middle;
                    _itemBg.transform.position = new Vector2(0, createPosy);
                    break;
                case 2:
                    _itemBg.tag = tag_right;
                    _itemBg.transform.position = new Vector2(-startPosx, createPosy);
                    break;
            }
            int rand;
            // Redraws until the index differs from the one used in the previous lane, so neighbors
            // never share a prefab; the pool needs at least two entries or this loop never ends.
            do
            {
                rand = Random.Range(0, itemArray.Length);
            }
            while (rand == lastIndex);
            lastIndex = rand;
            GameObject item = Instantiate(itemArray[rand] as GameObject, _itemBg.transform);
            // A Forbid item takes its lane's color on child 0 of its background, which is how the
            // player sees which lane to avoid next.
            if (item.CompareTag(tag_forbid))
            {
                switch (_itemBg.tag)
                {
                    case tag_left:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
                        break;
                    case tag_middle:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_middle;
                        break;
                    case tag_right:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_right;
                        break;
                }
            }
            // Appended in lane order, so the list keeps left, middle, right groups.
            existingItemList.Add(_itemBg.transform);
        }
    }

    /// <summary>
    /// Spawns a single background at the spawn height in the lane of the last passed tap, with a
    /// random item on it; unlike the row version, no neighbor check applies.
    /// </summary>
    private void CreateItem_Column(Object[] itemArray)
    {
        GameObject _itemBg = Instantiate(itemBg, itemContainer);
        switch (lastClickItemBg.tag)
        {
            case tag_left:
                _itemBg.tag = tag_left;
                _itemBg.transform.position = new Vector2(startPosx, createPosy);
                break;
            case tag_middle:
                _itemBg.tag = tag_middle;
                _itemBg.transform.position = new Vector2(0, createPosy);
                break;
            case tag_right:
                _itemBg.tag = tag_right;
                _itemBg.transform.position = new Vector2(-startPosx, createPosy);
                break;
        }
        GameObject item = Instantiate(itemArray[Random.Range(0, itemArray.Length)] as GameObject, _itemBg.transform);
        if (item.CompareTag(tag_forbid))
        {
            switch (_itemBg.tag)
            {
                case tag_left:
                    _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
                    break;
                case tag_middle:
                    _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_middle;
                    break;
                case tag_right:
                    _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_right;
                    break;
            }
        }
        existingItemList.Add(_itemBg.transform);
    }

    /// <summary>
    /// Picks the item pool from the score and spawns a row or a column item through the current
    /// moveType.
    /// </summary>
    private void LevelControl()
    {
        // Score bands: up to 10 uses lv_1; 11 to 20 adds lv_2; 21 to 30 adds lv_3; 31 to 60 adds
        // lv_4; each later band of 10 adds three more lv_5 prefabs, up to 24 above 130.
        if (score <= 10)
        {
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(lv_1);
            }
            else
            {
                CreateItem_Column(lv_1);
            }
        }
        else if (score <= 20)
        {
            // The pool is built once per band; the first call in the band finds itemObjs null
            // because the previous band cleared it at its last score.
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length];
                itemObjs = lv_1.Concat(lv_2).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            // Score rises by exactly one per pass, so each band's last score is always reached and
            // triggers the rebuild.
            if (score == 20)
            {
                itemObjs = null;
            }
        }
        else if (score <= normalScore)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length];
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == normalScore)
            {
                itemObjs = null;
            }
        }
        else if (score <= 60)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length];
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 60)
            {
                itemObjs = null;
            }
        }
        else if (score <= 70)
        {
            if (itemObjs == null)
            {
                // Only the first three lv_5 prefabs join here, e.g. at score 65; Array.Copy throws
                // if lv_5 has fewer entries than requested, so the top band needs at least 24.
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 3];
                tempObjs = new Object[3];
                System.Array.Copy(lv_5, tempObjs, 3);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 70)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 80)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 6];
                tempObjs = new Object[6];
                System.Array.Copy(lv_5, tempObjs, 6);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 80)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 90)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 9];
                tempObjs = new Object[9];
                System.Array.Copy(lv_5, tempObjs, 9);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 90)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 100)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 12];
                tempObjs = new Object[12];
                System.Array.Copy(lv_5, tempObjs, 12);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 100)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 110)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 15];
                tempObjs = new Object[15];
                System.Array.Copy(lv_5, tempObjs, 15);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 110)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 120)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 18];
                tempObjs = new Object[18];
                System.Array.Copy(lv_5, tempObjs, 18);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 120)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else if (score <= 130)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 21];
                tempObjs = new Object[21];
                System.Array.Copy(lv_5, tempObjs, 21);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
            if (score == 130)
            {
                itemObjs = null;
                tempObjs = null;
            }
        }
        else
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_1.Length + lv_2.Length + lv_3.Length + lv_4.Length + 24];
                tempObjs = new Object[24];
                System.Array.Copy(lv_5, tempObjs, 24);
                itemObjs = lv_1.Concat(lv_2).Concat(lv_3).Concat(lv_4).Concat(tempObjs).ToArray();
            }
            if (moveType == MoveType.Row)
            {
                CreateItem_Row(itemObjs);
            }
            else
            {
                CreateItem_Column(itemObjs);
            }
        }
    }

    /// <summary>
    /// Runs on the first tap: the front row drops 5 to the click row (-5 to -10) and grows, the
    /// other rows drop 4 (the top row goes from 11 to 7), and a new row spawns at 11.
    /// </summary>
    private void FirstMove()
    {
        for (int i = 0; i < existingItemList.Count; i++)
        {
            if (i < 3)
            {
                Transform temp = existingItemList[i];
                existingItemList[i].DOScale(scaleMax, 0.3f);
                // Colliders turn on when the row arrives; in guide mode only the target lane is
                // enabled, raised in sort order and highlighted.
                existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_0, 0.3f).onComplete = () =>
                {
                    if (MenuPanel.instance.mode == MenuPanel.Mode.Guide)
                    {
                        if (nextClickTag == temp.tag)
                        {
                            temp.GetComponent<BoxCollider2D>().enabled = true;
                            var itemSprite = temp.GetComponent<SpriteRenderer>();
                            itemSprite.sortingOrder += 6;
                            for (int j = 0; j < temp.childCount; j++)
                            {
                                var childSprite = temp.GetChild(j).GetComponent<SpriteRenderer>();
                                childSprite.sortingOrder += 6;
                            }
                            SetFlashTrack(temp, false);
                        }
                    }
                    else
                    {
                        temp.GetComponent<BoxCollider2D>().enabled = true;
                    }
                };
            }
            else
            {
                existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_1, 0.3f);
            }
        }
        // The start item already sits in rollbackList from OnEnable, so nothing from
        // existingItemList moves there on this step.
        moveType = MoveType.Row;
        CreateItem_Row(lv_1);
    }

    //交替行排列开始
    private void Move_Row()
    {
        // After a row move all of rollbackList is the passed row and is destroyed; after a column
        // move only its first entry, the lowest item in that lane, is removed, and the list is
        // re-sorted so the front three entries form a row again.
        if (moveType == MoveType.Row)
        {
            for (int i = 0; i < rollbackList.Count; i++)
            {
                Destroy(rollbackList[i].gameObject);
            }
        }
        else
        {
            existingItemList.Remove(rollbackList[0]);
            Destroy(rollbackList[0].gameObject);
            ReorderExistingItemList();
        }
        rollbackList.Clear();
        for (int i = 0; i < existingItemList.Count; i++)
        {
            // The row just passed drops 5 below the click row and leaves existingItemList for
            // rollbackList only when its tween completes.
            if (i < 3)
            {
                Transform temp = existingItemList[i];
                existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_0, 0.3f).onComplete = () =>
                {
                    rollbackList.Add(temp);
                    existingItemList.Remove(temp);
                };
            }
            else if (i < 6)
            {
                // The next row drops into the click row, grows and becomes tappable when it
                // arrives.
                Transform temp = existingItemList[i];
                existingItemList[i].DOScale(scaleMax, 0.3f);
                existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_0, 0.3f).onComplete = () =>
                {
                    if (MenuPanel.instance.mode == MenuPanel.Mode.Guide)
                    {
                        // For a Forbid target the guide enables and highlights every lane except
                        // the forbidden color, keeping up to two highlights; otherwise only the
                        // matching lane.
                        if (nextClickTag == tag_forbid)
                        {
                            if (temp.tag != forbidColorTag)
                            {
                                temp.GetComponent<BoxCollider2D>().enabled = true;
                                var itemSprite = temp.GetComponent<SpriteRenderer>();
                                itemSprite.sortingOrder += 6;
                                for (int j = 0; j < temp.childCount; j++)
                                {
                                    var childSprite = temp.GetChild(j).GetComponent<SpriteRenderer>();
                                    childSprite.sortingOrder += 6;
                                }
                                SetFlashTrack(temp, true);
                            }
                        }
                        else if (nextClickTag == temp.tag)
                        {
                            temp.GetComponent<BoxCollider2D>().enabled = true;
                            var itemSprite = temp.GetComponent<SpriteRenderer>();
                            itemSprite.sortingOrder += 6;
                            for (int j = 0; j < temp.childCount; j++)
                            {
                                var childSprite = temp.GetChild(j).GetComponent<SpriteRenderer>();
                                childSprite.sortingOrder += 6;
                            }
                            SetFlashTrack(temp, false);
                        }
                    }
                    else
                    {
                        temp.GetComponent<BoxCollider2D>().enabled = true;
                    }
                };
            }
            else
            {
                // Rows further up close the gap by 4.
                existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_1, 0.3f);
            }
        }
        moveType = MoveType.Row;
        if (MenuPanel.instance.mode == MenuPanel.Mode.Guide)
        {
            GuideLevelControl();
        }
        else
        {
            LevelControl();
        }
    }

    /// <summary>
    /// Builds the reverse of the last row move as tweens that start at once: parked items rise 5,
    /// the front row rises 5 and shrinks back, and the rest rise 4; auto-kill is off so Relive can
    /// play them backwards.
    /// </summary>
    private void RollBack_Row()
    {
        rollbackTweenerList.Clear();
        for (int i = 0; i < rollbackList.Count; i++)
        {
            rollbackTweenerList.Add(rollbackList[i].DOMoveY(rollbackList[i].position.y + gapPosy_0, 0.3f).SetAutoKill(false));
        }
        for (int i = 0; i < existingItemList.Count; i++)
        {
            if (i < 3)
            {
                rollbackTweenerList.Add(existingItemList[i].DOMoveY(existingItemList[i].position.y + gapPosy_0, 0.3f).SetAutoKill(false));
                rollbackTweenerList.Add(existingItemList[i].DOScale(scaleOrginal, 0.3f).SetAutoKill(false));
            }
            else
            {
                rollbackTweenerList.Add(existingItemList[i].DOLocalMoveY(existingItemList[i].position.y + gapPosy_1, 0.3f).SetAutoKill(false));
            }
        }
    }
    //交替行排列结束

    //整列排列开始
    private void Move_Column()
    {
        if (moveType == MoveType.Row)
        {
            for (int i = 0; i < rollbackList.Count; i++)
            {
                Destroy(rollbackList[i].gameObject);
            }
        }
        else
        {
            existingItemList.Remove(rollbackList[0]);
            Destroy(rollbackList[0].gameObject);
        }
        rollbackList.Clear();
        ReorderExistingItemList();
        // Entries before the tapped one can't match, because i % 3 is never -1.
        int clickIndex = -1;
        for (int i = 0; i < existingItemList.Count; i++)
        {
            if (existingItemList[i] == curClickItemBg)
            {
                clickIndex = i;
            }
            if (i % 3 == clickIndex)
            {
                // Example in the middle lane: the tapped item at -10 drops to -15, the one at -5
                // moves to -10, grows and becomes tappable, and the one at -1 drops to -5.
                if (existingItemList[i].position.y <= -gapPosy_0 && existingItemList[i].position.y > clickPosy)
                {
                    Transform temp = existingItemList[i];
                    existingItemList[i].DOMoveY(clickPosy, 0.3f);
                    existingItemList[i].DOScale(scaleMax, 0.3f).onComplete = () =>
                    {
                        temp.GetComponent<BoxCollider2D>().enabled = true;
                    };
                }
                else if (existingItemList[i].position.y <= clickPosy)
                {
                    existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_0, 0.3f);
                }
                else
                {
                    existingItemList[i].DOMoveY(existingItemList[i].position.y - gapPosy_1, 0.3f);
                }
                rollbackList.Add(existingItemList[i]);
            }
        }
        // LevelControl now takes the column branch and spawns one item at the top of the tapped
        // lane.
        moveType = MoveType.Column;
        LevelControl();
    }

    /// <summary>
    /// Reverses a column move; rollbackList is sorted lowest first, so entry 0 is the tapped item,
    /// entry 1 is the one that reached the click row, and the rest rose by 4.
    /// </summary>
    private void RollBack_Column()
    {
        rollbackTweenerList.Clear();
        for (int i = 0; i < rollbackList.Count; i++)
        {
            if (i == 0)
            {
                rollbackTweenerList.Add(rollbackList[i].DOMoveY(rollbackList[i].position.y + gapPosy_0, 0.3f).SetAutoKill(false));
            }
            else if (i == 1)
            {
                rollbackTweenerList.Add(rollbackList[i].DOMoveY(rollbackList[i].position.y + gapPosy_0, 0.3f).SetAutoKill(false));
                rollbackTweenerList.Add(rollbackList[i].DOScale(scaleOrginal, 0.3f).SetAutoKill(false));
            }
            else
            {
                rollbackTweenerList.Add(rollbackList[i].DOLocalMoveY(rollbackList[i].position.y + gapPosy_1, 0.3f).SetAutoKill(false));
            }
        }
    }

    /// <summary>
    /// Two bubble sorts, by x and then by y; the second only swaps on a strictly greater y, so x
    /// order survives within a row, giving bottom row first, each left to right.
    /// </summary>
    private void ReorderExistingItemList()
    {
        for (int i = 0; i < existingItemList.Count - 1; i++)
        {
            for (int j = 0; j < existingItemList.Count - i - 1; j++)
            {
                // Example: (4,-10), (-4,-10), (0,-5) become (-4,-10), (0,-5), (4,-10) by x, then
                // (-4,-10), (4,-10), (0,-5) by y.
                if (existingItemList[j].position.x > existingItemList[j + 1].position.x)
                {
                    Transform temp = existingItemList[j];
                    existingItemList[j] = existingItemList[j + 1];
                    existingItemList[j + 1] = temp;
                }
            }
        }
        for (int i = 0; i < existingItemList.Count - 1; i++)
        {
            for (int j = 0; j < existingItemList.Count - i - 1; j++)
            {
                if (existingItemList[j].position.y > existingItemList[j + 1].position.y)
                {
                    Transform temp = existingItemList[j];
                    existingItemList[j] = existingItemList[j + 1];
                    existingItemList[j + 1] = temp;
                }
            }
        }
    }
    //整列排列结束

    public void ClearItemContainer()
    {
        existingItemList.Clear();
        rollbackList.Clear();
        foreach (Transform item in itemContainer)
        {
            Destroy(item.gameObject);
        }
    }

    /// <summary>
    /// Pulses the lane sprite under an item that has just become tappable in guide mode; the lane
    /// comes from the sign of the item's local x.
    /// </summary>
    private void SetFlashTrack(Transform temp, bool isForbid)
    {
        // A Forbid target lights up to two lanes, rewinding and dropping the oldest when a third
        // comes; any other target rewinds all highlights so only one lane flashes.
        if (isForbid)
        {
            if (flashTrackList.Count >= 2)
            {
                flashTrackList[0].Rewind();
                flashTrackList.Remove(flashTrackList[0]);
            }
        }
        else
        {
            for (int i = 0; i < flashTrackList.Count; i++)
            {
                flashTrackList[i].Rewind();
            }
            flashTrackList.Clear();
        }
        SpriteRenderer sprite;
        if (temp.localPosition.x < 0)
        {
            sprite = leftSprite;
        }
        else if (temp.localPosition.x > 0)
        {
            sprite = rightSprite;
        }
        else
        {
            sprite = middleSprite;
        }
        // Alpha goes to 0.8 and back forever; auto-kill is off so Rewind can restore the sprite's
        // alpha later.
        flashTrackList.Add(sprite.DOFade(0.8f, 0.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear).SetAutoKill(false));
    }

    //新手引导
    private void GuideCreateItem(Object[] itemArray)
    {
        int lastIndex = -1;
        for (int i = 0; i < 3; i++)
        {
            GameObject _itemBg = Instantiate(itemBg, itemContainer);
            switch (i)
            {
                case 0:
                    _itemBg.tag = tag_left;
                    _itemBg.transform.position = new Vector2(startPosx, createPosy);
                    break;
                case 1:
                    _itemBg.tag = tag_middle;
                    _itemBg.transform.position = new Vector2(0, createPosy);
                    break;
                case 2:
                    _itemBg.tag = tag_right;
                    _itemBg.transform.position = new Vector2(-startPosx, createPosy);
                    break;
            }
            int rand;
            do
            {
                rand = Random.Range(0, itemArray.Length);
            }
            while (rand == lastIndex);
            lastIndex = rand;
            GameObject item = Instantiate(itemArray[rand] as GameObject, _itemBg.transform);
            if (item.CompareTag(tag_forbid))
            {
                switch (_itemBg.tag)
                {
                    case tag_left:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_left;
                        break;
                    case tag_middle:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_middle;
                        break;
                    case tag_right:
                        _itemBg.transform.GetChild(0).GetComponent<SpriteRenderer>().color = MenuPanel.instance.selectedColor_right;
                        break;
                }
            }
            existingItemList.Add(_itemBg.transform);
        }
    }

    /// <summary>
    /// Guide pacing: at scores 10, 15 and 20 it shows the next guide step, and it spawns one row
    /// from a pool chosen by guideInsRow.
    /// </summary>
    private void GuideLevelControl()
    {
        if (score == 10)
        {
            MenuPanel.instance.gamePanel.ShowGuideDes(2);
        }
        else if (score == 15)
        {
            MenuPanel.instance.gamePanel.ShowGuideDes(3);
        }
        else if (score == 20)
        {
            MenuPanel.instance.gamePanel.ShowGuideDes(4);
        }
        // Since guideInsRow starts at 7, the first four passes spawn lv_1 rows, the next five use
        // lv_2 and lv_3, and the five after that use lv_1 plus one Forbid prefab; once guideInsRow
        // passes 20 no row is spawned.
        if (guideInsRow <= 10)
        {
            CreateItem_Row(lv_1);
        }
        else if (guideInsRow <= 15)
        {
            if (itemObjs == null)
            {
                itemObjs = new Object[lv_2.Length + lv_3.Length];
                itemObjs = lv_2.Concat(lv_3).ToArray();
            }
            CreateItem_Row(itemObjs);
            if (guideInsRow == 15)
            {
                itemObjs = null;
            }
        }
        else if (guideInsRow <= 20)
        {
            if (itemObjs == null)
            {
                // The pool is lv_1 with a single Forbid prefab loaded from Resources added at the
                // end.
                itemObjs = new Object[lv_1.Length + 1];
                System.Array.Copy(lv_1, itemObjs, lv_1.Length);
                itemObjs[itemObjs.Length - 1] = Resources.Load("Prefab/Item/Lv_4/forbid", typeof(Object));
            }
            CreateItem_Row(itemObjs);
            if (guideInsRow == 20)
            {
                itemObjs = null;
            }
        }
        guideInsRow++;
    }
}
