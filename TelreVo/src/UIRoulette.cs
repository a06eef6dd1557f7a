/*
 * Runs a roulette panel that spins a wheel of coin multipliers. Each refresh builds the wheel for
 * the current spin count: the multiplier table is expanded into one slot per count, spread apart
 * by SplitAndRearrange, and shown as labels around the wheel over a shaded wedge mesh. Pressing
 * start checks the coin cost, starts the unbounded spin in Update and asks the server for a
 * result; once the response arrives, Update eases the wheel onto a slot matching the chosen entry
 * and shows the result. spinTimes, shared by all these steps, picks the table and the cost, and it
 * advances only when the server grant succeeds. Closing tells the server the roulette has ended
 * and loads the Main scene.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using UnityEngine;
using Debug = UnityEngine.Debug;


public class UIRoulette : UIPanel
{
	public UIButton btnStart;
	public UIButton btnSpinAgain;
    public UITextMeshShadow descText;
    /// <summary>
    /// Number of granted spins so far; it selects the multiplier table, the cost and the frame art.
    /// </summary>
    private int spinTimes;

    public GameObject RouletteObj;
    public UITextMeshShadow RouletteItemTemplate;

    public ex3DSprite spinningFrame;
    public ex3DSprite knifeSprite;
    public ex3DSprite forkSprite;
    public ex3DSprite titleSprite;

    public exAtlas atlas;

    public UIGraphicNumber coinValue;
    public UIGraphicNumber resultMultiplier;
    public UIGraphicNumber resultValue;
    public GameObject questionMark;
    List<UITextMeshShadow> allItems = new List<UITextMeshShadow>();

    public Color[] rouletteItemColor;

    /// <summary>
    /// Degrees per second while spinning freely. rotationTime is the least free-spin time before a
    /// result may start stopping the wheel.
    /// </summary>
    private float rotationSpeed = 300.0f;
    private float rotationTime = 2.0f;
	private float currentRotation = 0f;

	private bool enableRotation = false;
	private bool isRotationStopping = false;

	/// <summary>
	/// The rotation at which the stop began and the rotation the wheel must come to rest at;
	/// StopRotate sets both.
	/// </summary>
	private float controlRotateStart = 0f;
	private float controlRotateEnd = 0f;

	RouletteSpinResponseDto resDto = null;
    /// <summary>
    /// Wheel slots in display order; each multiplier entry appears once per its count.
    /// </summary>
    List<RouletteItemProperty> rearrangedItems = new List<RouletteItemProperty>();
    private GameObject wheelObject;
    private Mesh wheelMesh;
    private Material wheelMaterial;

	public override void OnPushed()
	{
        // Loads the stage's coin total into the inventory as roulette coins before any cost is
        // read.
        InventoryDto invDto = Player.Instance.UserState.Dto.Inventory;
        invDto.RouletteCoin = TelreVo.Stage.Current.Coins;
        spinTimes = 0;

		btnStart.AddUniqueEventHandler(OnBtnStartClick);
        btnSpinAgain.AddUniqueEventHandler(OnBtnStartClick);
		btnClose.AddUniqueEventHandler(OnBtnCloseClick);
	}
	
	public override void OnPopped()
	{
		// Mirrors the handlers added in OnPushed.
		btnStart.evClick -= OnBtnStartClick;
        btnSpinAgain.evClick -= OnBtnStartClick;
		btnClose.evClick -= OnBtnCloseClick;
		
		base.OnPopped();
	}

    public override void OnPreShow()
    {
        base.OnPreShow();
        
        descText.SetText("Class Bonus\n+500");
        btnClose.SetActive(false);
        btnStart.SetActive(true);
        btnSpinAgain.SetActive(false);
        Refresh();
    }


    public override void Refresh()
    {
        // Resets the result area to the question mark and destroys the previous wheel labels
        // before building new ones for the current spinTimes.
        questionMark.SetActive(true);
        resultMultiplier.SetActive(false);
        resultValue.SetActive(false);

        RouletteObj.transform.localRotation = Quaternion.identity;
        if (allItems.Count > 0)
        {
            for(int i = 0; i < allItems.Count; i++)
            {
                GameObject.Destroy(allItems[i].gameObject);
            }
            allItems.Clear();
        }

        UpdateToNormalOrPremiumSprite(spinTimes);

        List<RouletteItemProperty> multipliers = GameData.Instance.RouletteData.GetRouletteItems(spinTimes);
        CreateRouletteWheel(multipliers);

        int coin = Player.Instance.UserState.Dto.Inventory.RouletteCoin;
		// The cost depends on both the spin count and the current coins, and it is shown on the
		// spin-again button.
		int cost = GameData.Instance.RouletteData.GetRouletteCost(spinTimes, coin);
         
        coinValue.SetNumber(coin);
        btnSpinAgain.label.SetColorByResource(eItemTypeId.Coin, cost);
        btnSpinAgain.label.SetText(cost.ToString());
    }

    private void UpdateToNormalOrPremiumSprite(int spinCount)
    {
        // Only spin counts 0 and 1 change the art: 0 uses the 01 set and 1 the 02 set. Later spins
        // keep the set already applied.
        if (spinCount > 1)
        {
            return;
        }

        int spinTimes = spinCount == 0 ? 1 : 2;

        spinningFrame.textureInfo = atlas.GetTextureInfoByName("Roulette_Frame_0"+ spinTimes);
        knifeSprite.textureInfo = atlas.GetTextureInfoByName("Roulette_knife0" + spinTimes);
        forkSprite.textureInfo = atlas.GetTextureInfoByName("Roulette_fork0" + spinTimes);
        titleSprite.textureInfo = atlas.GetTextureInfoByName("Roulette_GraphicFont_0" + spinTimes);
    }

    private void CreateRouletteWheel(List<RouletteItemProperty> multipliers)
    {
        int count = multipliers.Count;
        rearrangedItems.Clear();
        // Walks the table from last to first, adding each entry count times. For example, a table
        // [a×2, b×2] gives [b, b, a, a].
        for (int i = count - 1; i >= 0; i--)
        {
            for(int j = 0; j < multipliers[i].count; j++)
            {
                rearrangedItems.Add(multipliers[i]);
            }
        }
        // Spreads repeated entries apart, so [b, b, a, a] becomes [b, a, b, a].
        rearrangedItems = SplitAndRearrange(rearrangedItems);
        count = rearrangedItems.Count;

        float dist_from_center = 240f;

        for (int i = 0; i < count ; i++)
        {
            GameObject item = Instantiate(RouletteItemTemplate.gameObject) as GameObject;
            item.gameObject.SetActive(true);
            item.transform.parent = RouletteObj.transform;
            
            // Slot i sits clockwise at 360*i/count degrees, 240 units from the centre and slightly
            // in front of the wheel. For example, with 8 slots, slot 2 is at 90 degrees.
            float rotation = 360f * i / count;
            Quaternion quat = Quaternion.Euler(0f, 0f, -rotation);
            item.transform.localRotation = quat;
            item.transform.localPosition = quat * new Vector3(0f, dist_from_center, - 2f);

            // 텍스트 설정
            UITextMeshShadow tms = item.GetComponent<UITextMeshShadow>();
            allItems.Add(tms);

            tms.SetText("x" + rearrangedItems[i].multiplier);
        }

        // The mesh is built from rearrangedItems, so it must follow the rearranging above.
        CreateWheelMesh();
    }

    private void CreateWheelMesh()
    {
        int count = rearrangedItems.Count;

        float dist_from_center = 240f;
        // Three blocks of count vertices: the rim points, a copy of the rim points, and the centre
        // repeated. The copy lets each wedge own its three vertices, so each wedge gets one flat
        // shade.
        Vector3[] points = new Vector3[count * 3];
        int[] idx = new int[count * 3];
        
        Color[] colors = new Color[count * 3];
        
        int i_idx = 0;

        // Half a slot's angle. Rim points are shifted back by it so that wedge i is centred on
        // label i.
        float angleDelta = 180f / count;
        for (int i = 0; i < count; i++)
        {
            float rotation = 360f * i / count - angleDelta;
            Quaternion quat = Quaternion.Euler(0f, 0f, -rotation);
            points[i] = quat * new Vector3(0f, dist_from_center, -2f);
            points[i + count] = points[i];
            points[i + count * 2] = Vector3.zero;
            
            int idx_outer_curr = i + count*2;
            int idx_inner_curr = i;
            
            // The wedge's second rim vertex is the next rim point taken from the copy block; the
            // last slot wraps to index count.
            int idx_inner_next = (i == count - 1) ? count : i + count + 1;
            
            idx[i_idx] = idx_outer_curr;
            idx[i_idx+1] = idx_inner_curr;
            idx[i_idx + 2] = idx_inner_next;
            
            i_idx+=3;
            
            // Grey level rises with the slot index, from black at slot 0 toward white; alpha stays
            // at 1.
            Color col = (Color.white * (float)i / count);
            col.a = 1f;
            colors[idx_outer_curr] = col;
            colors[idx_inner_curr] = col;
            colors[idx_inner_next] = col;
        }
        
        // Frees the previous wheel's mesh, material and object before building a replacement.
        if (wheelObject != null)
        {
            Destroy(wheelMesh);
            Destroy(wheelMaterial);
            Destroy(wheelObject);
        }

        GameObject roulleteWheel = new GameObject("RouletteWheel", new Type[] { typeof(MeshRenderer) });
        MeshFilter mf = roulleteWheel.AddComponent<MeshFilter>();
        Mesh mesh = new Mesh();
        
        mesh.vertices = points;
        mesh.triangles = idx;
        mesh.colors = colors;
        mesh.Optimize();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mf.mesh = mesh;
        Shader shd = Shader.Find("Custom/AlphaBlend");
        Material mt = new Material(shd);
        roulleteWheel.renderer.material = mt;
        roulleteWheel.transform.parent = RouletteObj.transform;
        roulleteWheel.transform.localPosition = Vector3.forward;
        wheelObject = roulleteWheel;
        wheelMesh = mesh;
        wheelMaterial = mt;
    }

    /// <summary>
    /// Deals items at even positions into one list and odd positions into the other, rearranges
    /// each recursively, and joins them with the even list first. Example: indices 0 to 3 come out
    /// as 0, 2, 1, 3. Lists of two or fewer items are returned unchanged.
    /// </summary>
    private List<RouletteItemProperty> SplitAndRearrange(List<RouletteItemProperty> items)
    {
        if (items.Count <= 2)
        {
            return items;
        }

        int halfCnt = (int)(items.Count / 2f);

        List<RouletteItemProperty> splitA = new List<RouletteItemProperty>(halfCnt);
        List<RouletteItemProperty> splitB = new List<RouletteItemProperty>(items.Count - halfCnt);

        for (int i = 0; i < items.Count; i++)
        {
            if (i % 2 == 0)
            {
                splitB.Add(items[i]);
            }
            else
            {
                splitA.Add(items[i]);
            }
        }

        splitB = SplitAndRearrange(splitB);
        splitA = SplitAndRearrange(splitA);

        splitB.AddRange(splitA);
        return splitB;
    }
    
    void Update()
    {
        if(enableRotation)
        {
            // The wheel spins at full speed until rotationTime runs out and a server result has
            // arrived; only then does it start stopping.
            rotationTime -= Time.deltaTime;
            float rot = Time.deltaTime * rotationSpeed;

            if(rotationTime < 0 && resDto != null)
            {
                if(!isRotationStopping)
                {
                    StopRotate();
                    isRotationStopping = true;
                }
                
                // Speed is scaled by the fraction of the stop still left, so the wheel slows as it
                // nears the target. Example: start 100, end 270 and current 185 give half speed,
                // 150 degrees per second. Within 1 degree, the wheel snaps to the target and the
                // result is shown.
                rot *= (controlRotateEnd - currentRotation) / (controlRotateEnd - controlRotateStart);

                currentRotation += rot;
                const float epsilon = 1.0f;
                if(Mathf.Abs(currentRotation - controlRotateEnd) < epsilon)
                {
                    RouletteObj.transform.localRotation = Quaternion.Euler(0f, 0f, -controlRotateEnd);
                    enableRotation = false;

                    ShowResult();
                    return;
                }
            }
            
            if(!isRotationStopping)
            {
                currentRotation += rot;
                // Keeps the free-spin rotation between 0 and 360, the range StopRotate measures
                // its target from.
                if(currentRotation > 360)
                {
                    currentRotation -= 360;
                }
            }
            
            RouletteObj.transform.localRotation = Quaternion.Euler(0f, 0f, -currentRotation);
        }
    }

    public void ShowResult()
    {
        btnStart.SetActive(false);
        btnSpinAgain.SetActive(true);
        btnClose.SetActive(true);
        
        questionMark.SetActive(false);
        resultMultiplier.SetActive(true);
        resultValue.SetActive(true);
    }

    public void SetResultText()
    {
        int coin = Player.Instance.UserState.Dto.Inventory.RouletteCoin;

        // Reads the table for the current spinTimes, before the success callback increments it.
        List<RouletteItemProperty> multiplers = GameData.Instance.RouletteData.GetRouletteItems(spinTimes);

        float resMultiplier = multiplers[resDto.SelectedItem].multiplier;
        resultMultiplier.SetNumber((int)resMultiplier);
        // The payout is the roulette coins times the multiplier, both truncated to int.
        resultValue.SetNumber((int)(coin * resMultiplier));
    }

	void StartRotate()
	{
		enableRotation = true;
		rotationTime = 2.0f;
	    // Clears any earlier result so that Update keeps spinning until the new response arrives.
	    resDto = null;
		isRotationStopping = false;

        AudioUtils.FireCustomEvent("RouletteSpin");
	}

	void StopRotate()
	{
        // By the time resDto is set, a granted spin has already incremented spinTimes, so the
        // previous count selects the table the wheel was built from.
        List<RouletteItemProperty> multiplers = GameData.Instance.RouletteData.GetRouletteItems(spinTimes - 1);
        RouletteItemProperty selected = multiplers[resDto.SelectedItem];
        List<int> sameMultiIdxes = new List<int>();

        for(int i = 0; i < rearrangedItems.Count; i++)
        {
            // Slots hold the entry objects themselves, repeated, so every copy of the selected
            // entry matches; one of them is then picked at random.
            if (rearrangedItems[i].GetHashCode() == selected.GetHashCode())
            {
                sameMultiIdxes.Add(i);
            }
        }

        // sameMultiIdxes중 아무거나 선택
        int selectedIdx = sameMultiIdxes[UnityEngine.Random.Range(0, sameMultiIdxes.Count)];

        int itemCnt = rearrangedItems.Count;
		controlRotateStart = currentRotation;

        // This rotation brings the chosen slot to the top: slot i sits at 360*i/count clockwise,
        // so the wheel turns through the rest of a circle. Example: with 8 slots, slot 2 gives
        // 270. If the target is less than 10 degrees ahead, a full turn is added so the wheel
        // turns at least 10 more degrees.
        controlRotateEnd = (1f - (float)selectedIdx / (float)itemCnt) * 360f;

        if (controlRotateEnd - controlRotateStart < 10f)
            controlRotateEnd += 360f;
	}

	private void OnBtnStartClick(UIButton btn)
	{
        InventoryDto invDto = Player.Instance.UserState.Dto.Inventory;

        int cost = GameData.Instance.RouletteData.GetRouletteCost(spinTimes, invDto.RouletteCoin);
		// Spins only when the inventory accepts removing the cost.
		if (!InventoryHelper.CanAdd(invDto, eItemTypeId.Coin, -cost))
		{
			return;
		}

        // Spin again rebuilds the wheel for the incremented spinTimes before spinning.
        if(btn == btnSpinAgain) // Refresh를 한번더 해준다.
        {
            Refresh();
        }

		StartRotate();

		btnClose.SetActive(false);
		btnStart.SetActive(false);
        btnSpinAgain.SetActive(false);

		// On success, the callback stores the result, which lets Update start stopping, and
		// advances spinTimes only when the grant succeeds. On error, it stops the wheel and
		// restores the buttons for either a first or a later spin.
		Connection.Instance.Server.RouletteSpin(spinTimes, res => {
            resDto = res.Object as RouletteSpinResponseDto;
            SetResultText();

            if(PlayerHelper.OnGetRouletteItem(Player.Instance.UserState.Dto.Id, invDto, spinTimes, resDto.SelectedItem, GameData.Instance.RouletteData))
            {
                spinTimes++;
                UIResult uiResult = GuiManager.Instance.GetUIPanel(eGUI_Id.GUI_RESULT) as UIResult;
                if (uiResult != null)
                {
                    uiResult.rouletteCoin = Player.Instance.UserState.Dto.Inventory.RouletteCoin;
                }
            }
        }, response => {

            enableRotation = false;
            
			if (spinTimes == 0)
			{
				btnStart.SetActive(true);
			}
			else
			{
                btnClose.SetActive(true);
				btnSpinAgain.SetActive(true);
			}
			
			return true;
		});
	}


	private void LoadMainScene()
	{
		GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_NULL);
		WorldGameState state = new WorldGameState();
		GameStateManager.Instance.LoadStage("Main", state);
	}
	
	private void OnBtnCloseClick(UIButton btn)
	{
        // While a result is shown, closing is ignored until two spins have been granted.
        if(resultValue.gameObject.activeSelf && spinTimes < 2)
        {
            return;
        }

        // The wait panel covers the end-of-roulette request. Success and error both close it and
        // load the Main scene; only a successful status ends the roulette on the player.
        GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_WAIT, eGUI_Control.GUI_KEEP_PREVIOUS_ACTIVE);
        Connection.Instance.Server.RouletteSpin(-1, res => { // 전체 돌렸는지 확인.
            RouletteSpinResponseDto rsRes = res.Object as RouletteSpinResponseDto;

            if (rsRes != null && rsRes.status == OperationStatus.Success)
            {
                var invDto = Player.Instance.UserState.Dto.Inventory;
                PlayerHelper.OnRouletteEnd(Player.Instance.UserState.Dto.Id, invDto);
            }
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
            LoadMainScene();
        }, error => {
            GuiManager.Instance.CloseUIPanel(eGUI_Id.GUI_WAIT);
            LoadMainScene();
            return true;   
        });
	}
}
