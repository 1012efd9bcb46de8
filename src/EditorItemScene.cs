/*
 * Drives the level editor scene: a select panel lists one button per saved level, and choosing one
 * opens an edit panel with a grid of EditoringItem cells built from that level's JSON file. Level
 * ids live in LevelData/AllLevel.json and each level in LevelData/Level{id}.json, read and written
 * through FileHelper. AddOneLevel appends an id and writes an empty level; SaveLevel writes
 * occupied cells back and returns to the list; BackToList destroys the grid. Button indexes are
 * positions in AllLevelId, not ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using DG.Tweening;
public class EditorItemScene : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one other code reaches.
    /// </summary>
    public static EditorItemScene It;

    List<int> AllLevelId;

    public int CurrentSelectedIndex;
    public Text CurrentLevelT;

    [Header("EditorPanel")]
    public GameObject EditorPanel;
    public Transform EditoringItemContent;
    public EditoringItem EditoringItemPrefab;

    [Header("SelectPanel")]
    public GameObject SelectPanel;
    public Transform LevelBtnContent;
    public Button LevelBtnPrefab;
    public Button SaveLevelDataBtn;
    public Button CancleEditorBtn;

    public EditorItemPanel EditorItemPanel;
    public AddNewLevelPanel AddNewLevelPanel;

    public Button AddOneLevelBtn;

    public GridLayoutGroup gridLayout;

    public int currentMapWidth;
    public int currentMapHeight;

    public Toggle UseDefaultTog;
    public Toggle DefaultRotateTog;
    public Toggle DefaultDragTog;
    public Toggle DefaultMoveTog;
    public RectTransform EnterItem;

    /// <summary>
    /// Indexed [x, y]; null while the select panel is shown.
    /// </summary>
    EditoringItem[,] editoringItems;
    /// <summary>
    /// 脚本生存周期中最先执行的方法。
    /// </summary>
    void Awake()
    {
        It = this;

        Debug.LogError(Application.persistentDataPath);
    }
    private void Start()
    {
        LoadLevelList();
        // Passes indexes 0 to Count-1, one button per stored id.
        for (int i = 1; i <= AllLevelId.Count; i++)
        {
            CreateLevelListBtnUI(i - 1);
        }
        AddOneLevelBtn.onClick.AddListener(AddOneLevelBtnClick);
        SaveLevelDataBtn.onClick.AddListener(SaveLevel);
        CancleEditorBtn.onClick.AddListener(() => { BackToList(); });

        // Starts on the select panel with no grid.
        BackToList();
    }

    public void AddOneLevel(int width, int height)
    {
        int index = AllLevelId.Count;
        int _id = 0;
        if (AllLevelId.Count > 0)
        {
            // The new id is the last id plus one, not the largest: ids 0,1,4 give 5, and an empty
            // list gives 0.
            _id = AllLevelId[AllLevelId.Count - 1]+1;
        }
        AllLevelId.Add(_id);
        // index equals the old count, so the button is labelled with the new count, e.g. LV4 when
        // three levels existed.
        CreateLevelListBtnUI(index);

        SaveLevelList();

        string _levelDataPath = "LevelData/Level" + _id + ".json";
        FileHelper.CreateFileInPersistentData(_levelDataPath);
        JsonData levelData = new JsonData();
        levelData["width"] = width;
        levelData["height"] = height;
        levelData["data"] = new JsonData();
        // A new level starts with the given size and an empty data array.
        levelData["data"].SetJsonType(JsonType.Array);

        FileHelper.WriteFile(_levelDataPath, levelData.ToJson());

    }

    void AddOneLevelBtnClick()
    {
        AddNewLevelPanel.Open();
    }
    /// <summary>
    /// 返回到主列表
    /// </summary>
    void BackToList()
    {
        if (editoringItems != null)
        {
            for (int y = 0; y < currentMapHeight; y++)
            {
                for (int x = 0; x < currentMapWidth; x++)
                {
                    // Unity's bool conversion is false for missing or destroyed objects, so empty
                    // slots are skipped.
                    if (editoringItems[x, y])
                    {
                        Destroy(editoringItems[x, y].gameObject);
                    }
                }
            }
        }
        editoringItems = null;
        EditorPanel.gameObject.SetActive(false);
        SelectPanel.gameObject.SetActive(true);
    }
    /// <summary>
    /// 生成关卡列表按钮
    /// </summary>
    void CreateLevelListBtnUI(int _levelIndex)
    {
        Button btn = Instantiate(LevelBtnPrefab, LevelBtnContent);
        // Instantiate puts the button last; moving it to childCount-2 keeps the child that was
        // last before it at the end.
        btn.transform.SetSiblingIndex(LevelBtnContent.childCount - 2);
        btn.gameObject.SetActive(true);
        btn.GetComponentInChildren<Text>().text = "LV" + (_levelIndex + 1);
        // The lambda captures this call's _levelIndex, so each button loads its own list position.
        btn.onClick.AddListener(() => { LoadLevel(_levelIndex); });

    }
    /// <summary>
    /// 读取关卡列表
    /// </summary>
    void LoadLevelList()
    {
        AllLevelId = new List<int>();
        string _allLevelDataPath = "LevelData/AllLevel.json";
        string _str = string.Empty;
        _str = FileHelper.ReadFileOrCreat(_allLevelDataPath);
        // An empty or newly created file leaves AllLevelId empty.
        if (_str != string.Empty)
        {
            JsonData AllLevelData = JsonMapper.ToObject(_str);
            for (int i = 0; i < AllLevelData.Count; i++)
            {
                // Each entry is read through its string form and must parse as an int, or
                // int.Parse throws.
                int levelId = int.Parse(AllLevelData[i].ToString());
                AllLevelId.Add(levelId);
            }
        }
    }
    /// <summary>
    /// 保存关卡列表
    /// </summary>
    void SaveLevelList()
    {
        string _allLevelDataPath = "LevelData/AllLevel.json";
        string _str = ConvertTools.ListToJson(AllLevelId);
        FileHelper.CreateFileInPersistentData(_allLevelDataPath);
        FileHelper.WriteFile(_allLevelDataPath, _str);
    }

    /// <summary>
    /// 保存关卡
    /// </summary>
    public void SaveLevel()
    {
        JsonData currentLevelData = new JsonData();
        currentLevelData["width"] = currentMapWidth;
        currentLevelData["height"] = currentMapHeight;
        currentLevelData["data"] = new JsonData();
        currentLevelData["data"].SetJsonType(JsonType.Array);
        int confVauleCount = 0;
        // Cells are visited row by row (y outer, x inner), and only those with itemData.type above
        // 0 are stored, so the saved array lists occupied cells in that order.
        for (int y = 0; y < currentMapHeight; y++)
        {
            for (int x = 0; x < currentMapWidth; x++)
            {
                if (editoringItems[x, y].itemData.type > 0)
                {
                    // Add appends a placeholder at index confVauleCount, which the next line
                    // overwrites with the cell's ToJson result.
                    currentLevelData["data"].Add(confVauleCount);
                    currentLevelData["data"][confVauleCount] = editoringItems[x, y].itemData.ToJson();
                    confVauleCount++;
                }
            }
        }
        // The file name uses the level's id from AllLevelId, not its list position.
        string _levelDataPath = "LevelData/Level" + AllLevelId[CurrentSelectedIndex] + ".json";
        FileHelper.WriteFile(_levelDataPath, currentLevelData.ToJson());
        BackToList();
    }
    /// <summary>
    /// 加载关卡
    /// </summary>
    public void LoadLevel(int levelIndex)
    {
        CurrentSelectedIndex = levelIndex;
        CurrentLevelT.text = "LEVEL " + (CurrentSelectedIndex + 1);
        EditorPanel.gameObject.SetActive(true);
        SelectPanel.gameObject.SetActive(false);
        string _levelDataPath = "LevelData/Level" + AllLevelId[CurrentSelectedIndex] + ".json";
        string _str = string.Empty;
        _str = FileHelper.ReadFileOrCreat(_levelDataPath);
        JsonData LevelData = JsonMapper.ToObject(_str);
        currentMapWidth = int.Parse(LevelData["width"].ToString());
        currentMapHeight = int.Parse(LevelData["height"].ToString());

        editoringItems = new EditoringItem[currentMapWidth, currentMapHeight];
        // Integer division of 1040 and 1260 by the grid size, taking the smaller so square cells
        // fit both ways: width 5 and height 7 give 208 and 180, so cells are 180.
        int widthValue = 1040 / currentMapWidth;
        int heighthValue = 1260 / currentMapHeight;
        int cellSize = Mathf.Min(widthValue, heighthValue);
        gridLayout.cellSize = new Vector2(cellSize, cellSize);

        EnterItem.sizeDelta=new Vector2(cellSize,cellSize);

        // Odd widths keep EnterItem at x 0. Even widths shift it left by half a cell: width 8 and
        // height 10 give -63.
        if (currentMapWidth % 2 == 1)
        {
            EnterItem.anchoredPosition = new Vector2(0, EnterItem.anchoredPosition.y);
        }
        else
        {
            EnterItem.anchoredPosition = new Vector2(-(cellSize / 2), EnterItem.anchoredPosition.y);
        }



        // Every cell gets an empty item first; saved entries then overwrite only the cells they
        // name.
        for (int y = 0; y < currentMapHeight; y++)
        {
            for (int x = 0; x < currentMapWidth; x++)
            {
                EditoringItem item = Instantiate(EditoringItemPrefab, EditoringItemContent);
                item.Init(x, y);
                item.gameObject.SetActive(true);
                editoringItems[x, y] = item;
            }
        }
        JsonData ConfArr = LevelData["data"];
        for (int i = 0; i < ConfArr.Count; i++)
        {
            JsonData data = ConfArr[i];
            AllMapData.ItemData itemD = new AllMapData.ItemData();
            itemD.Parse(data);
            // Each entry's x and y must lie inside the saved width and height, or the array index
            // throws.
            editoringItems[itemD.x, itemD.y].SetItem(itemD);
        }
    }

    /// <summary>
    /// 返回主界面
    /// </summary>
    public void BackMainMenuScene()
    {
        GameSceneManager.OpenMenuScene();
    }
}
