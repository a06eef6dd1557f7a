/*
 * Runs the pre-stage goal panel that previews every wave's monsters, then feeds them into the HUD
 * wave line-up. OnPreShow tallies the monsters into unique icons and hands them to the aligner.
 * OnShow picks the localized description, blinks the tap hint and starts the aligner's move-in.
 * OnBegin may come from a tap, a drag, multiplayer polling or the game-started event. It proceeds
 * only once the aligner is done and, in multiplayer, every player is ready, and then plays the
 * tear animation, whose end lets OnUpdate spawn one monster per SpawnDelay. After the last spawn
 * and a ready line-up, the panel closes and the secret shop, given OnDone, may open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Stage goal panel
/// </summary>
public class UIStageGoal : UIPanel
{
    public GameObject monsterGroupTemplate;

    /// <summary>
    /// In multiplayer, the ready-to-start event is sent again every five seconds of waiting until
    /// the game begins.
    /// </summary>
    const float fWaitingTimeMax = 5.0f;
    const float SpawnDelay = 0.05f;
    float fWaitingTime = 0.0f;

    public UIStageGoalAligner aligner;
    public UIButton begin;
    public ex3DSprite  labelDesc;
    public exTextureInfo[]  descTexInfo;
    public UITextMeshShadow labelMultiplayerWaiting;

    public UITextMeshShadow tapHint;
    public UIStageGoalTearAnimation tearAnimation;

    public List<TelreVo.MonsterWave> waveData { get; set; }

    public bool IsDone
    {
        get; private set;
    }

    public bool IsDismissable { get; set; }
    public bool MultiplayerReadyToStart { get; private set; }

    Dictionary<string, int> monsterCount;
    Dictionary<string, int> midBossCount;
    Dictionary<string, int> bossCount;

    class CharacterSummary
    {
        public UICharacterIcon icon;
        public bool midboss, boss;
    }
    List<CharacterSummary> uniqueIcons;

    float spawnTimer;
    int waveIndex, monsterIndex;
    bool beginSpawn;
    int spawnIndex;
    bool beginClicked;
    bool stopBlinkText;

    public static UIStageGoal Instance
    {
        get;
        private set;
    }

    public override void Awake()
    {
        base.Awake();

        // Only the first instance is kept, and OnDestroy clears it.
        if (Instance == null) Instance = this;

        spawnTimer = 0f;
        spawnIndex = waveIndex = monsterIndex = 0;
        beginSpawn = false;
        tearAnimation.tapHint = tapHint.transform;

        MultiplayerReadyToStart = false;

        if (TelreVo.Stage.Current.Resource.Type == TelreVo.Game.Shared.eStageTypeId.STY_MULTIPLAYER)
        {
            // The handler is added only for multiplayer stages. OnDestroy removes it
            // unconditionally, and removing an absent delegate from a C# event has no effect.
            TelreVo.Multiplayer.MultiplayerManager.Instance.onEventGameStarted += OnMultiplayerGameStarted;
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        TelreVo.Multiplayer.MultiplayerManager.Instance.onEventGameStarted -= OnMultiplayerGameStarted;

        Instance = null;
    }

    public override void OnPreShow()
    {
        if (TelreVo.Stage.Current.Resource.Type == TelreVo.Game.Shared.eStageTypeId.STY_MULTIPLAYER)
        {
            // A multiplayer panel stays non-dismissable until all players are ready, and
            // MultiplayerReadyToStart starts the resend timer in OnUpdate.
            IsDismissable = false;
            MultiplayerReadyToStart = true;

            TelreVo.Multiplayer.MultiplayerManager.Instance.SendEventReadyToStart();
        }
        else
        {
            IsDismissable = true;
        }

        PopulateMonsterWaves();
        begin.AddUniqueEventHandler(OnBegin);
        base.OnPreShow();
    }

    public override void OnShow()
    {
        var lang = GameData.Instance.Localization.Language;
        switch (lang)
        {
            case TelreVo.Game.Shared.eLanguages.ja:
                // Japanese uses entry 1 and all other languages use entry 0, so descTexInfo needs
                // at least two entries.
                labelDesc.textureInfo = descTexInfo[1];
                break;

            default:
                labelDesc.textureInfo = descTexInfo[0];
                break;
        }

        labelDesc.gameObject.SetActive(true);

        tapHint.SetActive(true);
        if (TelreVo.Stage.Current.Resource.Type == TelreVo.Game.Shared.eStageTypeId.STY_MULTIPLAYER)
            tapHint.SetText(TelreVo.Game.Shared.eLocalizationId.ID_MULTIPLAYER_CONNECTED);
        else
            tapHint.SetText(TelreVo.Game.Shared.eLocalizationId.ID_TOUCH_SCREEN_TO_START);
        // A loopCount of 0 loops until stopBlinkText is set in OnBegin.
        StartCoroutine(BlinkText(tapHint, 0, 1, 0.5f));     // Always on.

        aligner.MoveIn();
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    public void OnDone()
    {
        IsDone = true;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        // Any drag on the panel is treated the same as pressing the begin button.
        OnBegin(begin);
        return true;
    }

    void OnBegin(UIButton src)
    {
        // This is evaluated before the early return, so CheckMultiplayerAllReady can set
        // IsDismissable even when the call is then ignored.
        var IsMultiplayerAllReady = CheckMultiplayerAllReady(TelreVo.Multiplayer.MultiplayerManager.Instance.GamePlayers);

        // && binds tighter than ||, so this returns if begin was already accepted, or if the begin
        // field is set and the aligner has not finished. The check reads the field, not src, so
        // null-source calls are gated too.
        if (beginClicked || begin != null && !aligner.IsDone) return;

        if (TelreVo.Stage.Current.Resource.Type == TelreVo.Game.Shared.eStageTypeId.STY_MULTIPLAYER)
        {
            if (!IsMultiplayerAllReady)
            {
                return;
            }
        }

        aligner.transform.parent = this.transform;
        aligner.transform.rotation = Quaternion.identity;
        aligner.RotateToNormal();

        StopCoroutine("BlinkText");
        // BlinkText checks this flag to leave its loop and, on exit, leave the hint hidden.
        stopBlinkText = true;
        tapHint.SetActive(false);

        //Remove eventlistener of multiplayer
        if (TelreVo.Stage.Current.Resource.Type == TelreVo.Game.Shared.eStageTypeId.STY_MULTIPLAYER)
        {
            TelreVo.Multiplayer.MultiplayerManager.Instance.onEventGameStarted -= OnMultiplayerGameStarted;
        }

        tearAnimation.StartTearAnimation();
        // Monster spawning in OnUpdate starts only after the tear animation raises its end event.
        tearAnimation.AnimationEndEvent += () => { beginSpawn = true; };

        begin.RemoveEventHandler(OnBegin);

        spawnTimer = 0f;

        IsDone = false;
        // Once set, later calls from drags, OnUpdate polling or the game-started event return at
        // once.
        beginClicked = true;
    }

    //MultiplayerManager의 EvtCallResponseReadyToStart를 통해 Enemy의 READY상태 Notify를 받으면 호출됨
    public void OnMultiplayerGameStarted(List<TelreVo.Multiplayer.NetworkPlayer> playerList)
    {
        IsDismissable = true;
        OnBegin(null);
    }

    //player들의 상태가 Ready면 true 반환, 하나라도 상태가 ready가 아니면 false 반환
    private bool CheckMultiplayerAllReady(List<TelreVo.Multiplayer.NetworkPlayer> playerList)
    {
        // A player counts as ready when its state is at or past EMGS_READYTOSTART, and an empty
        // player list counts as all ready.
        bool isReady = true;

        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].CurrentGameState < TelreVo.Multiplayer.NetworkPlayer.EMULTIPLAYER_GAMESTATE.EMGS_READYTOSTART)
            {
                isReady = false;
                break;
            }
        }

        if (isReady)
            IsDismissable = true;

        return isReady;
    }

    public override void OnUpdate(float deltaT)
    {
        if (MultiplayerReadyToStart)
        {
            fWaitingTime += deltaT;
            if (fWaitingTime >= fWaitingTimeMax)
            {
                fWaitingTime = 0f;
                TelreVo.Multiplayer.MultiplayerManager.Instance.SendEventReadyToStart();
            }
            //UIStageGoalAligner와 monster spawn을 완료 했다면
            if (aligner.IsDone)
            {
                if (CheckMultiplayerAllReady(TelreVo.Multiplayer.MultiplayerManager.Instance.GamePlayers))
                {
                    OnBegin(null);
                }
            }
                            
        }
        if (!beginSpawn) return;
        
        // This emits one spawn per SpawnDelay. With dt 0.02, the timer reads 0.02, 0.04, then
        // 0.06, and the fourth tick resets it and spawns.
        if (spawnTimer < SpawnDelay)
        {
            spawnTimer += deltaT;
            return;
        }

        spawnTimer = 0f;
        // After the last monster, each interval checks whether the line-up is ready. The panel
        // closes only then, and WaitSyncRelease is called on each of these ticks.
        if (waveIndex >= waveData.Count)
        {
            if (TelreVo.Hud.Instance.GetWaveLineUp().AllReady())
            {
                GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL, eGUI_Control.GUI_NORMAL, true);
                UISecretShop.TryOpenPanel(OnDone);
                beginSpawn = false;
            }

            TelreVo.Hud.Instance.GetWaveLineUp().WaitSyncRelease();
            return;
        }

        var icon = ConsumeIcon(waveData[waveIndex].Monsters[monsterIndex++]);
        // This is true only when the current wave is the final one and holds exactly one monster.
        bool isLastWave = (waveData.Count - 1 == waveIndex) && (1 == waveData[waveIndex].Monsters.Count);
        TelreVo.Hud.Instance.GetWaveLineUp().SpawnIn(icon, icon.characterId, icon.skillLevel, icon.transform.position, spawnIndex++, waveIndex, isLastWave);

        // The icon hides once its remaining count text reaches "0".
        if (icon.count.GetText() == "0")
        {
            icon.gameObject.SetActive(false);
        }

        // Advancing here makes the next tick read the first monster of the following wave.
        if (monsterIndex >= waveData[waveIndex].Monsters.Count)
        {
            waveIndex++;
            monsterIndex = 0;
        }
    }

    //icontable에 있는 값들을 1씩 감산
    private UICharacterIcon ConsumeIcon(TelreVo.StageMonster monster)
    {
        // The match uses the same character id and skill level as the tally key, plus the boss
        // flags. Every monster in waveData was tallied in PopulateMonsterWaves, so a match exists
        // while waveData is unchanged.
        UICharacterIcon icon = uniqueIcons.Find(e => e.icon.characterId == monster.characterId && e.boss == monster.isBoss && e.midboss == monster.IsMidBoss && monster.skillLevel == e.icon.skillLevel).icon;
        // The remaining count lives only in the icon's text, so it is parsed back, decremented and
        // written again.
        int current = int.Parse(icon.count.GetText());
        icon.count.SetText((current - 1).ToString());
        return icon;
    }

    void PopulateMonsterWaves()
    {
        monsterCount = new Dictionary<string, int>();
        midBossCount = new Dictionary<string, int>();
        bossCount = new Dictionary<string, int>();

        uniqueIcons = new List<CharacterSummary>();

        for (int i = 0; i < waveData.Count; ++i)
        {
            var currentWave = waveData[i];

            for (int j = 0; j < currentWave.Monsters.Count; ++j)
            {
                var stageMonsterData = currentWave.Monsters[j];
                // The key is "characterId.1.skillLevel", for example skill 3 gives "<id>.1.3",
                // with character level fixed at 1. Separate dictionaries let one character be
                // counted apart as a regular, mid-boss or boss.
                string markup = stageMonsterData.characterId.ToString() + "." + 1 + "." + stageMonsterData.skillLevel;
                Dictionary<string, int> container = null;

                if (stageMonsterData.isBoss)
                {
                    container = bossCount;
                }
                else if (stageMonsterData.IsMidBoss)
                {
                    container = midBossCount;
                }
                else
                {
                    container = monsterCount;
                }

                if (container.ContainsKey(markup))
                {
                    // monster table에 있으면 count를 +1
                    container[markup]++;
                }
                else
                {
                    // monster table에 없으면 추가시킴
                    container.Add(markup, 1);
                }
            }
        }

        foreach (var key in monsterCount.Keys)
        {
            // Icon scale is 3 for regulars, 6 for mid-bosses and 2 for bosses, and only bosses
            // pass the boss flag to SetEnemy.
            var icon = CreateIcon(key, monsterCount[key], 3f);
            aligner.Add(icon.transform);
            uniqueIcons.Add(new CharacterSummary() { icon = icon });
        }
        foreach (var key in midBossCount.Keys)
        {
            var icon = CreateIcon(key, midBossCount[key], 6f);
            // AddMidBoss and AddBigBoss each hold a single transform, so with several distinct
            // keys each call replaces the previous one in the aligner.
            aligner.AddMidBoss(icon.transform);
            uniqueIcons.Add(new CharacterSummary() { icon = icon, midboss = true });
        }
        foreach (var key in bossCount.Keys)
        {
            var icon = CreateIcon(key, bossCount[key], 2f, true);
            aligner.AddBigBoss(icon.transform);
            uniqueIcons.Add(new CharacterSummary() { icon = icon, boss = true });
        }

        aligner.Arrange();
    }

    UICharacterIcon CreateIcon(string markup, int count, float iconScale, bool isBoss = false)
    {
        //string - > int
        string[] markups = markup.Split('.');
        var iconGroup = GameObject.Instantiate(monsterGroupTemplate) as GameObject;
        iconGroup.SetActive(true);
        UICharacterIcon icon = iconGroup.GetComponent<UICharacterIcon>();

        // The first key part is the enum name produced by ToString, which Enum.Parse turns back
        // into the character id.
        var character = (TelreVo.Game.Shared.eCharacterId)System.Enum.Parse(typeof(TelreVo.Game.Shared.eCharacterId), markups[0]);
        var charLevel = int.Parse(markups[1]);
        var skillLevel = int.Parse(markups[2]);
        icon.SetEnemy(character, charLevel, skillLevel, UICharacterIconSetOptions.None, isBoss);

        icon.count.SetText(count.ToString());
        icon.sprite.transform.localScale = Vector3.one * iconScale;
        return icon;
    }

    IEnumerator BlinkText(UITextMeshShadow textMesh, int loopCount, float onDuration, float offDuration)
  {
		// A loopCount of 0 or less loops until stopped; a positive count blinks that many times.
		bool looping = (loopCount <= 0);

		while ((looping || loopCount > 0) && !stopBlinkText)
		{
			if (textMesh == null) break;
			
			textMesh.SetActive(true);
			yield return new WaitForSeconds(onDuration);
			
			if (textMesh == null) break;

			textMesh.SetActive(false);
			yield return new WaitForSeconds(offDuration);

			if (!looping) --loopCount;
			if (stopBlinkText) break;

		}
		
		// On exit, the hint stays visible unless the loop ended because of stopBlinkText.
		if (textMesh != null)
			textMesh.SetActive(!stopBlinkText);
        
    }
}
