/*
 * Checks the rules the job tests depend on, using small custom levels: how far water flows, when a
 * level is won, how map files load, how progress and volume are saved, what the editor accepts,
 * and where the game-over and pause panels lead. Each test writes levels with Levels, opens them
 * with PlayCustom or editor commands, and then checks IsTong flags, PlayerPrefs, saved files or
 * screen lines.
 */
using System.IO;
using UnityEngine;
using Xunit;

// The rules the jobs rest on, and the faults mended in the game-over panel.
public class RuleTests : Play
{
    [Fact]
    public void WaterStopsAtAnOpeningThatDoesNotMeetAndGoesRoundALoopOnce()
    {
        // With angle 0 the outlet does not face the inlet pipe; Solved uses 270. In the loop
        // level, two corners and two type 4 pieces lead round to the outlet at (1,2).
        var notMeeting = Level(3, 2, Pipe(1, 0, 1, 90), Pipe(1, 1, 5, 0));
        var loop = Level(3, 3, Pipe(1, 0, 4, 0), Pipe(0, 0, 2, 90), Pipe(0, 1, 2, 0), Pipe(1, 1, 4, 0), Pipe(1, 2, 5, 270));
        Levels(Solved, notMeeting, loop);
        PlayCustom(2);
        Assert.True(Cell(1, 0).IsTong);
        Assert.False(Cell(1, 1).IsTong);
        Assert.Null(Line("GameOver"));
        // Back on the list, "#3" opens the loop level without going through the menu.
        Do("tap PauseBtn", "tap PauseBackBtn", "wait 1", "tap LevelItem(Clone)#3");
        Assert.True(Cell(0, 1).IsTong);
        Assert.True(Cell(1, 2).IsTong);
        Assert.NotNull(Line("GameOver"));
    }

    [Fact]
    public void ALevelIsWonOnlyWhenEveryOutletIsReached()
    {
        // A type 3 pipe feeds two outlets. With the left outlet at angle 90 only the right one is
        // reached, so there is no game over. At angle 0 both are reached and the level is won.
        var oneOfTwo = Level(3, 2, Pipe(1, 0, 3, 0), Pipe(2, 0, 5, 180), Pipe(0, 0, 5, 90));
        var both = Level(3, 2, Pipe(1, 0, 3, 0), Pipe(2, 0, 5, 180), Pipe(0, 0, 5, 0));
        Levels(Solved, oneOfTwo, both);
        PlayCustom(2);
        Assert.True(Cell(2, 0).IsTong);
        Assert.Null(Line("GameOver"));
        Do("tap PauseBtn", "tap PauseBackBtn", "wait 1", "tap LevelItem(Clone)#3");
        Assert.NotNull(Line("GameOver"));
    }

    [Fact]
    public void MapDataKeepsTheTilesBeforeABadOneAndShufflesWhenNotToldOtherwise()
    {
        // The middle tile carries only an x.
        var bad = "{\"width\":3,\"height\":2,\"shuffle\":true,\"data\":[" + Pipe(1, 0, 1, 90) + ",{\"x\":1},"
            + Pipe(1, 1, 5, 270) + "]}";
        Levels(bad, Solved);
        AllMapData.It.Init(GamePanel.GameType.Custom);
        // GetMap counts from 1, so map 1 is the first file. Map 2 is Solved, which has no shuffle
        // field and reads as false.
        var map = AllMapData.It.GetMap(1);
        Assert.True(map.shuffle);
        Assert.Equal(1, map.ItemDatas[0].type);
        Assert.Equal(0, map.ItemDatas[2].type);
        Assert.False(AllMapData.It.GetMap(2).shuffle);
    }

    [Fact]
    public void UnlocksAndTheBestTimeLastAcrossSceneLoadsAndOnlyEverImprove()
    {
        Levels(Solved, Solved, Solved);
        PlayerPrefs.SetInt("Level2Time", 100);
        PlayerPrefs.SetInt("CurrentUnLockMaxLevel", 2);
        // Winning level 2 lowers its time from 100 to 0 and raises the unlock from 2 to 3.
        Do("tap StartCustomGameBtn", "wait 1", "tap LevelItem(Clone)#2", "tap OverBackBtn", "wait 2");
        // A worse time and a lower unlock change nothing.
        LevelSelectPanel.It.LevelSeccessTimeChange(2, 50);
        LevelSelectPanel.It.LevelUnlock(1);
        Do("tap ListBackBtn", "tap StartCustomGameBtn", "wait 1");
        Assert.Equal(0, PlayerPrefs.GetInt("Level2Time"));
        Assert.Equal("Best \"0m 0s\"", Line("Number \"2\"", 1));
        Assert.NotEqual("Lock", Line("Number \"3\"", 1));
        Assert.Equal(3, LevelSelectPanel.It.CurrentUnLockMaxLevel);
    }

    [Fact]
    public void MutingSetsTheVolumeToZeroAndUnmutingToFull()
    {
        // The slider is set to 0.3 before the mute.
        Do("tap StartGameBtn", "wait 1", "tap SettingBtn", "slide MusicVolume 0.3", "tap MusicMute");
        Assert.Equal(0, GlobalAudioPlayer.audioPlayer.musicVolume);
        Do("tap MusicMute");
        // Unmuting sets full volume 1, not the earlier 0.3, and saves it.
        Assert.Equal("MusicVolume value=1", Line("MusicVolume"));
        Assert.Equal(1, PlayerPrefs.GetFloat("musicVolumeSliderValue"));
    }

    [Fact]
    public void AddingALevelRefusesBadSizesAndTakesTheIdAfterTheLast()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Data, "LevelData")).FullName;
        // The ids have a gap, so the new id 5 is the last id plus one, not the count 3 or the gap
        // 2.
        File.WriteAllText(Path.Combine(dir, "AllLevel.json"), "[0,1,4]");
        // Width 0 is refused and the panel stays open. So is the non-number "x". Width 3 is
        // accepted with the height of 2 already entered.
        Do("tap EditorLevelBtn", "tap AddLevelBtn", "type Width 0", "type Height 2", "tap AddOkBtn");
        Assert.NotNull(Line("AddLevelPanel"));
        Do("type Width x", "tap AddOkBtn", "type Width 3", "tap AddOkBtn");
        Assert.Null(Line("AddLevelPanel"));
        Assert.Equal("[0,1,4,5]", File.ReadAllText(Path.Combine(dir, "AllLevel.json")));
        Assert.Equal("{\"width\":3,\"height\":2,\"data\":[]}", File.ReadAllText(Path.Combine(dir, "Level5.json")));
    }

    [Fact]
    public void CancellingTheCellPanelLeavesTheCellAsItWas()
    {
        Do("tap EditorLevelBtn", "tap AddLevelBtn", "type Width 3", "type Height 2", "tap AddOkBtn", "tap LevelBtn(Clone)");
        // Cancelling after choosing a type and a flag leaves the cell empty, so the saved data
        // list stays empty.
        Do("tap Cell(Clone)", "tap Type3", "tap CanMove", "tap CellCancelBtn", "tap SaveBtn");
        Assert.Contains("\"data\":[]", File.ReadAllText(Path.Combine(Data, "LevelData", "Level0.json")));
    }

    [Fact]
    public void ContinueOnTheLastLevelGoesBackToTheList()
    {
        Levels(Solved, Solved);
        // The second level is the last, so continuing has no next level to load.
        PlayCustom(2);
        Do("tap OverContinueBtn", "wait 2");
        Assert.Null(Line("Board"));
        Assert.NotNull(Line("LevelList"));
    }

    [Fact]
    public void PauseBackAfterAGameOverStaysOnTheList()
    {
        // The level at index 2 is not solved, so the game goes on after continuing.
        Levels(Solved, Solved, Level(3, 2, Pipe(1, 1, 5, 0)), Solved);
        PlayCustom(2);
        Do("tap OverContinueBtn", "wait 2", "tap PauseBtn", "tap PauseBackBtn", "wait 2");
        // After continuing, level 3 is current. Going back from the pause menu must leave it
        // current and stay on the list.
        Assert.Equal(3, GamePanel.It.currentLevel);
        Assert.Null(Line("Board"));
        Assert.NotNull(Line("LevelList"));
    }
}
