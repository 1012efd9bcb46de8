/*
 * Keeps every level's layout in memory and hands maps back by 1-based level number. It is a lazily
 * created singleton. Init picks a source by game type: Normal reads bundled streaming assets,
 * Custom goes through FileHelper.ReadFileOrCreat. It first reads the id list from AllLevel.json,
 * then parses each Level{id}.json through JsonToMap into a MapData of ItemData cells. Init must
 * run before MapCount or GetMap, because MapDatas stays null until then, and each call replaces
 * both lists.
 */
using DG.Tweening.Plugins.Options;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AllMapData
{
    /// <summary>
    /// Backing field for It, created on first access and never reset.
    /// </summary>
    static AllMapData _it;
    AllMapData() { }
    List<MapData> MapDatas;
    List<int> AllLevelId;
    public static AllMapData It
    {
        get
        {
            if (_it == null)
            {
                _it = new AllMapData();
            }
            return _it;
        }
    }
    /// <summary>
    /// Maps are stored in the order of AllLevelId, so GetMap(n) returns the nth listed id, not the
    /// id n: with ids [3, 7], GetMap(2) gives Level7. For GameType.Time no index is read,
    /// AllLevelId stays empty and MapDatas ends empty.
    /// </summary>
    public void Init(GamePanel.GameType gameType)
    {
        MapDatas = new List<MapData>();
        LoadLevelList(gameType);
        for (int i = 0; i < AllLevelId.Count; i++)
        {
            string alldata = string.Empty;
            if (gameType == GamePanel.GameType.Normal)
            {
                alldata = FileHelper.ReadFileFromStreamingAsset("LevelData/Level" + AllLevelId[i] + ".json");
            }
            else if (gameType == GamePanel.GameType.Custom)
            {
                alldata = FileHelper.ReadFileOrCreat("LevelData/Level" + AllLevelId[i] + ".json");
            }
            JsonData alldataJD = JsonMapper.ToObject(alldata);
            MapDatas.Add(JsonToMap(alldataJD));
        }
    }

    void LoadLevelList(GamePanel.GameType gameType)
    {
        AllLevelId = new List<int>();
        string levelIdsString = string.Empty;
        if (gameType == GamePanel.GameType.Normal)
        {
            levelIdsString = FileHelper.ReadFileFromStreamingAsset("LevelData/AllLevel.json");
        }
        else if (gameType == GamePanel.GameType.Custom)
        {
            levelIdsString = FileHelper.ReadFileOrCreat("LevelData/AllLevel.json");
        }

        // Each entry goes through ToString and int.Parse, so ids may be JSON numbers or numeric
        // strings, and any other value throws.
        if (levelIdsString != string.Empty)
        {
            JsonData jsIds = JsonMapper.ToObject(levelIdsString);
            for (int i = 0; i < jsIds.Count; i++)
            {
                int levelId = int.Parse(jsIds[i].ToString());
                AllLevelId.Add(levelId);
            }
        }
        // Logs the raw index text on every load, on the error channel.
        Debug.LogError("关卡目录文件  ：" + levelIdsString);
    }
    MapData JsonToMap(JsonData alldata)
    {
        MapData mapData = new MapData();
        // width and height are required; a missing key or non-integer throws out of Init.
        mapData.width = int.Parse(alldata["width"].ToString());
        mapData.height = int.Parse(alldata["height"].ToString());
        // shuffle is optional: if the key is absent or unparseable the catch keeps the default
        // false.
        try
        {
            mapData.shuffle = bool.Parse(alldata["shuffle"].ToString());
        }
        catch { }
        JsonData data = alldata["data"];
        mapData.ItemDatas = new ItemData[data.Count];
        int i = 0;
        // The try wraps the whole loop, so the first bad cell is logged and parsing stops there.
        // Later slots of ItemDatas keep default values and the map is still returned.
        try
        {
            for (; i < data.Count; i++)
            {
                // Each element is serialised and parsed again so Parse receives a standalone
                // JsonData.
                string dataStr = data[i].ToJson();
                JsonData dataJS = JsonMapper.ToObject(dataStr);
                ItemData itemData = new ItemData();
                itemData.Parse(dataJS);
                mapData.ItemDatas[i] = itemData;
            }
        }
        catch (Exception e)
        {
            Debug.LogError(data[i].ToJson() + " 出现错误 " + e.Message);
        }
        return mapData;
    }

    public int MapCount()
    {
        return MapDatas.Count;
    }

    /// <summary>
    /// level is 1-based: level 1 reads MapDatas[0], and 0 or anything above MapCount() throws.
    /// </summary>
    public MapData GetMap(int level)
    {
        return MapDatas[level - 1];
    }



    /// <summary>
    /// One board cell: grid position, piece type, angle, and which player actions the piece allows.
    /// </summary>
    public struct ItemData
    {
        public int angle;
        public int type;
        public int x;
        public int y;
        public bool canRotate;
        public bool canDrag;
        public bool canMove;

        /// <summary>
        /// Uses the same seven keys Parse reads, so a written cell can be read back.
        /// </summary>
        public JsonData ToJson()
        {
            JsonData data = new JsonData();
            data["x"] = x;
            data["y"] = y;
            data["type"] = type;
            data["angle"] = angle;
            data["canRotate"] = canRotate;
            data["canDrag"] = canDrag;
            data["canMove"] = canMove;
            return data;
        }
        /// <summary>
        /// Every key is required; a missing or malformed value throws, which JsonToMap catches.
        /// </summary>
        public void Parse(JsonData data)
        {
            x = int.Parse(data["x"].ToString());
            y = int.Parse(data["y"].ToString());
            type = int.Parse(data["type"].ToString());
            angle = int.Parse(data["angle"].ToString());
            canRotate = bool.Parse(data["canRotate"].ToString());
            canDrag = bool.Parse(data["canDrag"].ToString());
            canMove = bool.Parse(data["canMove"].ToString());
        }

        public override string ToString()
        {
            return
            "x=" + x +
            "，y=" + y +
            "，type=" + type +
            ",canRotate=" + canRotate +
            "canDrag=" + canDrag +
            "，canMove=" + canMove;
        }
    }
    /// <summary>
    /// A whole level: grid size, its cells, and a shuffle flag that is false unless the file sets
    /// it.
    /// </summary>
    public struct MapData
    {
        public ItemData[] ItemDatas;
        public int width;
        public int height;
        public bool shuffle;
    }
}
