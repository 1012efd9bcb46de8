/*
 * Plays the game end to end through the Play base. Each test seeds PlayerPrefs or custom level
 * files, sends user commands (tap, swipe, drag, type, slide, wait) through Do, and then checks one
 * of three things: the screen lines read with Line, the sound and ad lines that Do returns, or the
 * live board through Cell. Tests that need a particular board write JSON levels with Levels and
 * open them with PlayCustom. Some first leave a built-in level with PauseBtn, PauseBackBtn and
 * ListBackBtn so that the custom list can be reached from the menu.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// One test a job, each played through the player's scenes as a user plays it.
public class JobTests : Play
{
    [Fact]
    public void StartOpensTheMenuWithAdsAndOneAudioPlayerThatSurvivesSceneLoads()
    {
        // The menu is on screen, and ads are initialised, before any command is sent.
        Assert.NotNull(Line("StartGameBtn"));
        Assert.True(Advertisement.isInitialized);
        // The reference is kept so Assert.Same can show the scene round trip neither replaced the
        // audio player nor destroyed it. Assert.True on a UnityEngine.Object is false once it is
        // destroyed.
        var audio = GlobalAudioPlayer.audioPlayer;
        Assert.True(audio);
        Do("tap StartGameBtn", "wait 1", "tap ListBackBtn", "wait 1");
        Assert.NotNull(Line("EditorLevelBtn"));
        Assert.Same(audio, GlobalAudioPlayer.audioPlayer);
        Assert.True(audio);
    }

    [Fact]
    public void LevelListShowsBuiltInLevelsLockedAboveTheMaximumWithBestTimes()
    {
        // Only level 1 has a stored time. 65 seconds must print as "1m 5s".
        PlayerPrefs.SetInt("CurrentUnLockMaxLevel", 2);
        PlayerPrefs.SetInt("Level1Time", 65);
        Do("tap StartGameBtn", "wait 1");
        // Three rows are counted, although only levels up to 2 are unlocked.
        var items = Screen.Split('\n').Count(l => l.Trim() == "LevelItem(Clone)");
        Assert.Equal(3, items);
        // Line with below = 1 reads the line printed under each number. Level 1 shows its best
        // time. Level 2 is unlocked but has no time, so the next item follows at once. Level 3 is
        // above the maximum of 2 and shows Lock.
        Assert.Equal("Best \"1m 5s\"", Line("Number \"1\"", 1));
        Assert.Equal("LevelItem(Clone)", Line("Number \"2\"", 1));
        Assert.Equal("Lock", Line("Number \"3\"", 1));
    }

    [Fact]
    public void PlayingALevelBuildsAndShufflesItsGridAndTheWaterFlowsFromTheInlet()
    {
        PlayerPrefs.SetInt("CurrentUnLockMaxLevel", 2);
        // "#2" picks the second item of that name, so level 2 opens.
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)#2", "wait 1");
        Assert.Equal("LevelTitle \"LV2\"", Line("LevelTitle"));
        // After the one-second wait the timer is past 1. The Time label shows the whole seconds
        // formatted by GamePanel.IntToTime.
        Assert.True(GamePanel.It.timer > 1);
        Assert.Equal("Time \"" + GamePanel.IntToTime((int)GamePanel.It.timer) + "\"", Line("Time"));
        Assert.Equal("Icon [pipe_1-sheet1] rot=270", Line("col=2，raw=0", 1));
        // The shuffle must leave cell (2,1) at a non-zero z angle.
        Assert.NotEqual(0, Cell(2, 1).ItemRotation.eulerAngles.z);
        Assert.Null(Line("GameOver"));
        // On an even width the inlet sits over the left one of the two middle columns.
        Levels(Solved, Level(8, 10, Pipe(0, 9, 5, 0)));
        // The ad started by PauseBackBtn needs the two-second wait. PlayCustom(2) then opens the
        // second custom item, the 8 by 10 level at index 1.
        Do("tap PauseBtn", "tap PauseBackBtn", "wait 2", "tap ListBackBtn");
        PlayCustom(2);
        // With width 8 the middle pair is columns 3 and 4, so the inlet's x must equal column 3's
        // x.
        Assert.Equal(Cell(3, 0).transform.position.x, GamePanel.It.EnterItem.position.x);
    }

    [Fact]
    public void TappingARotatablePipeTurnsIt()
    {
        // The first built-in level is opened with no wait.
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)");
        Do("tap col=2，raw=2");
        Assert.Equal("Icon [pipe_1-sheet0] rot=270", Line("col=2，raw=2", 1));
        // Do clears the output first, so the pipe_rotate sound in printed comes from this tap
        // alone.
        var printed = Do("tap col=2，raw=0");
        Assert.Contains("sound: pipe_rotate", printed);
        Assert.Equal("Icon [pipe_1-sheet1] rot=270", Line("col=2，raw=0", 1));
        // After one turn of (2,0), which shows rot=270, the water reaches the cell below it.
        Assert.True(Cell(2, 1).IsTong);
    }

    [Fact]
    public void SwipingAMovablePipeSlidesItIntoTheEmptyCell()
    {
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)");
        // A left swipe leaves the type 5 pipe at (3,2). A down swipe then moves it to (3,3) and
        // leaves type 0 behind.
        Do("swipe col=3，raw=2 left");
        Assert.Equal(5, Cell(3, 2).type);
        Do("swipe col=3，raw=2 down");
        Assert.Equal(0, Cell(3, 2).type);
        Assert.Equal(5, Cell(3, 3).type);
        Assert.Equal("Icon [pipe_5-sheet0] rot=180", Line("col=3，raw=3", 1));
    }

    [Fact]
    public void DraggingASwapPipeOntoAnotherSwapsThem()
    {
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)");
        // The drop onto (2,2) leaves (2,1) as type 2. The drop onto (1,3) exchanges it with a type
        // 1 pipe, so the icons trade places.
        Do("drag col=2，raw=1 col=2，raw=2");
        Assert.Equal(2, Cell(2, 1).type);
        var printed = Do("drag col=2，raw=1 col=1，raw=3");
        Assert.Contains("sound: pipe_change", printed);
        Assert.Equal("Icon [pipe_1-sheet0] rot=270", Line("col=2，raw=1", 1));
        Assert.Equal("Icon [pipe_2-sheet0]", Line("col=1，raw=3", 1));
        Assert.Null(Line("DragTip"));
        // Dropped while the target is still turning, the target takes the new angle at once; a
        // later flick onto no piece swaps nothing.
        Levels(Solved, Level(3, 2, Pipe(0, 1, 1, 0, "d"), Pipe(2, 1, 1, 0, "rd"), Pipe(1, 1, 5, 0)).Replace("\"data\"", "\"shuffle\":true,\"data\""));
        Do("tap PauseBtn", "tap PauseBackBtn", "wait 2", "tap ListBackBtn");
        PlayCustom(2);
        Vector2 a = Cell(0, 1).transform.position, b = Cell(2, 1).transform.position;
        // A press and release with no move is a tap, which starts the rotatable piece at b
        // turning.
        Engine.Press(b);
        Engine.Release();
        Engine.Press(a);
        Engine.Move(b);
        Engine.Release();
        // This flick ends 400 units below a.
        Engine.Press(a);
        Engine.Move(a - new Vector2(0, 400));
        Engine.Release();
        Do("wait 1");
        // The piece that was turning now sits at (0,1) with its finished 270. The piece moved to
        // (2,1) shows no rotation.
        Assert.Equal("Icon [pipe_1-sheet0] rot=270", Line("col=0，raw=1", 1));
        Assert.Equal("Icon [pipe_1-sheet0]", Line("col=2，raw=1", 1));
    }

    [Fact]
    public void WinningShowsTheTimeKeepsTheBestAndUnlocksTheNextLevel()
    {
        // Unlocking up to 2 lets level 2 open, and it is won at once because Solved is solved as
        // stored. The time is therefore 0, the best time is 0 and the unlock rises to 3.
        Levels(Solved, Solved, Solved);
        PlayerPrefs.SetInt("CurrentUnLockMaxLevel", 2);
        var printed = Do("tap StartCustomGameBtn", "wait 1", "tap LevelItem(Clone)#2");
        Assert.Contains("sound: victory_sound", printed);
        Assert.Equal("TimeText \"用时：0m 0s\"", Line("TimeText"));
        Assert.Equal(0, PlayerPrefs.GetInt("Level2Time", -1));
        Assert.Equal(3, PlayerPrefs.GetInt("CurrentUnLockMaxLevel"));
        // After the list reloads, level 2 shows the new best and level 3 no longer shows Lock.
        Do("tap OverBackBtn", "wait 2");
        Assert.Equal("Best \"0m 0s\"", Line("Number \"2\"", 1));
        Assert.NotEqual("Lock", Line("Number \"3\"", 1));
    }

    [Fact]
    public void GameOverPanelContinuesReplaysAndGoesBackThroughTheRewardedAd()
    {
        // The third custom level is an empty 3 by 2 board. PlayCustom(2) opens the second level,
        // titled LV2, which is won at once.
        Levels(Solved, Solved, Level(3, 2));
        PlayCustom(2);
        // Replaying the solved level wins it again, so victory_sound plays and the title stays
        // LV2.
        Assert.Contains("sound: victory_sound", Do("tap OverReplayBtn"));
        Assert.Equal("LevelTitle \"LV2\"", Line("LevelTitle"));
        Do("tap OverContinueBtn");
        // Continue first plays the rewarded ad. LV3 appears only after the wait.
        Assert.Equal("[ad playing: rewardedVideo]", Line("[ad"));
        Do("wait 2");
        Assert.Equal("LevelTitle \"LV3\"", Line("LevelTitle"));
        Do("tap OverBackBtn", "wait 2");
        Assert.Null(Line("Board"));
        Assert.NotNull(Line("LevelList"));
        // The panel of a scene that was left takes no part in a later ad.
        Do("tap ListBackBtn");
        PlayCustom(2);
        // This passes only if continuing leads to LV3 with no level list on screen.
        Do("tap OverContinueBtn", "wait 2");
        Assert.Equal("LevelTitle \"LV3\"", Line("LevelTitle"));
        Assert.Null(Line("LevelList"));
    }

    [Fact]
    public void PauseStopsTheTimerAndItsMenuContinuesReplaysAndGoesBack()
    {
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)", "tap PauseBtn");
        // The timer value is taken after the pause. It must not change over the two-second wait
        // and must grow once play continues.
        var paused = GamePanel.It.timer;
        Do("wait 2");
        Assert.Equal(paused, GamePanel.It.timer);
        Do("tap PauseContinueBtn");
        Assert.True(GamePanel.It.timer > paused);
        // Cell (2,0) is turned and then the level is replayed. The replay must restore its icon
        // with no rotation.
        Do("tap col=2，raw=0", "tap PauseBtn", "tap PauseReplayBtn");
        Assert.Equal("Icon [pipe_1-sheet0]", Line("col=2，raw=0", 1));
        Do("tap PauseBtn");
        Do("tap PauseBackBtn");
        // Going back from the pause menu plays the "video" ad, not the rewarded one, and returns
        // to the list.
        Assert.Equal("[ad playing: video]", Line("[ad"));
        Assert.Null(Line("Board"));
        Assert.NotNull(Line("LevelList"));
    }

    [Fact]
    public void TutorialLeadsThroughRotateSlideSwapAndTheWinMessageToTheWin()
    {
        // Each tip moves on only after its action: the same rotate, slide and swap used in the
        // tests above.
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)", "wait 1");
        Assert.StartsWith("Tip \"带有旋转标志的水管", Line("Tip"));
        Do("tap col=2，raw=0");
        Assert.StartsWith("Tip \"带有滑动标志的水管", Line("Tip"));
        Do("swipe col=3，raw=2 down");
        Assert.StartsWith("Tip \"带有交换标志的水管", Line("Tip"));
        Do("drag col=2，raw=1 col=1，raw=3");
        Assert.StartsWith("Tip \"联通所有出水口到进水口", Line("Tip"));
        // The board is joined by now, but the game-over panel waits until the last tip is tapped
        // away.
        Assert.Null(Line("GameOver"));
        Do("tap Tip");
        Assert.Null(Line("Tip"));
        Assert.Equal("TimeText \"用时：" + GamePanel.IntToTime((int)GamePanel.It.timer) + "\"", Line("TimeText"));
    }

    [Fact]
    public void SettingsMuteAndSetVolumesKeepAndApplyThemAndClose()
    {
        // Music is muted and the effects volume is set to 0.5.
        Do("tap StartGameBtn", "wait 1", "tap SettingBtn", "tap MusicMute", "slide SfxVolume 0.5");
        Assert.Equal("MusicVolume value=0 (disabled)", Line("MusicVolume"));
        Assert.Equal(0, GlobalAudioPlayer.audioPlayer.MusicAudio.volume);
        // The close button's own click already plays at the new effects volume.
        Assert.Contains("sound: btn_click volume 0.5", Do("tap SettingsCloseBtn"));
        Assert.Null(Line("Settings"));
        // Re-entering the list starts the music at the muted volume 0. Reopening the settings
        // shows both values were kept.
        Assert.Contains("sound: music_ingame volume 0 loop", Do("tap ListBackBtn", "tap StartGameBtn", "wait 1"));
        Do("tap SettingBtn");
        Assert.Equal("MusicMute on", Line("MusicMute"));
        Assert.Equal("SfxVolume value=0.5", Line("SfxVolume"));
    }

    [Fact]
    public void BackFromTheLevelListOpensTheMenu()
    {
        Do("tap StartGameBtn", "wait 1", "tap ListBackBtn");
        Assert.Null(Line("LevelList"));
        Assert.NotNull(Line("StartGameBtn"));
    }

    [Fact]
    public void EditorAddsOpensFillsAndSavesALevelThenGoesBack()
    {
        // A 3 by 4 level is added and opened. The default drag flag is set, then the second cell
        // gets type 2 and one rotation before saving.
        Do("tap EditorLevelBtn", "tap AddLevelBtn", "type Width 3", "type Height 4", "tap AddOkBtn");
        Do("tap LevelBtn(Clone)", "tap UseDefault", "tap DefaultDrag");
        Do("tap Cell(Clone)#2", "tap Type2", "tap CellRotateBtn", "tap CellOkBtn", "tap SaveBtn");
        Assert.Null(Line("EditorPanel"));
        Do("tap LevelBtn(Clone)");
        // The offsets count from the first Cell(Clone) line. The edited cell's icon is two lines
        // below it and its DragMark three lines below.
        Assert.Equal("Icon [pipe_2-sheet0] rot=270", Line("Cell(Clone)", 2));
        Assert.Equal("DragMark", Line("Cell(Clone)", 3));
        Do("tap CancelBtn", "tap MenuBtn");
        Assert.NotNull(Line("StartGameBtn"));
    }

    [Fact]
    public void CustomGamePlaysTheLevelsMadeInTheEditor()
    {
        // In a 3 by 2 level, cell #2 gets type 1 turned once and cell #5 gets type 5 turned three
        // times. The assertions below show #5 at column 1, row 1.
        Do("tap EditorLevelBtn", "tap AddLevelBtn", "type Width 3", "type Height 2", "tap AddOkBtn");
        Do("tap LevelBtn(Clone)", "tap Cell(Clone)#2", "tap Type1", "tap CellRotateBtn", "tap CellOkBtn");
        Do("tap Cell(Clone)#5", "tap Type5", "tap CellRotateBtn", "tap CellRotateBtn", "tap CellRotateBtn", "tap CellOkBtn");
        Do("tap SaveBtn", "tap MenuBtn", "tap StartCustomGameBtn", "wait 1");
        // One saved level gives exactly one list item.
        Assert.Equal(1, Screen.Split('\n').Count(l => l.Trim() == "LevelItem(Clone)"));
        Do("tap LevelItem(Clone)");
        Assert.Equal("LevelTitle \"LV1\"", Line("LevelTitle"));
        // One press shows 270, so three presses show 3 × 270 = 810, which is 90 modulo 360.
        // OverBackBtn on screen shows the level counts as won.
        Assert.Equal("Icon [pipe_5-sheet1] rot=90", Line("col=1，raw=1", 1));
        Assert.NotNull(Line("OverBackBtn"));
    }

    [Fact]
    public void AudioPlayerPlaysMusicAndEffectsIncludingPositionalOnes()
    {
        Assert.Contains("sound: music_ingame volume 1 loop", Do("tap StartGameBtn", "wait 1"));
        var first = GlobalAudioPlayer.audioPlayer.MusicAudio;
        // Playing the same track again replaces the music source, and the old one is destroyed.
        GlobalAudioPlayer.PlayMusic("music_ingame");
        Assert.Contains("sound: music_ingame volume 1 loop", Do("wait 0.05"));
        Assert.False(first);
        // The first call plays; a repeat inside the clip's length is dropped.
        GlobalAudioPlayer.PlaySFXAtPosition("pipe_move", Vector3.zero, GamePanel.It.transform);
        GlobalAudioPlayer.PlaySFXAtPosition("pipe_move", Vector3.zero);
        // Within the half-second wait only one pipe_move line prints, whether or not a parent
        // transform is given.
        Assert.Equal("sound: pipe_move volume 1\n", Do("wait 0.5").Replace("\r", ""));
        GlobalAudioPlayer.PlaySFXAtPosition("pipe_move", Vector3.zero);
        // This repeat is played, so the clip ends within the half second.
        Assert.Equal("sound: pipe_move volume 1\n", Do("wait 0.05").Replace("\r", ""));
    }

    [Fact]
    public void BannerShowsAtTheBottomOnceAdsAreInitialised()
    {
        // The banner is printed as the screen's first line.
        Assert.Equal("[banner: banner, BOTTOM_CENTER]", Screen.Split('\n')[0].Trim());
    }

    [Fact]
    public void RewardedAdsButtonShowsItsAdWhenReadyAndLoadsTheNext()
    {
        Assert.Equal("WatchAdBtn", Line("WatchAdBtn"));
        // While the ad plays the button is disabled. It is enabled again once the ad has finished.
        Do("tap WatchAdBtn");
        Assert.Equal("[ad playing: video]", Line("[ad"));
        Assert.Equal("WatchAdBtn (disabled)", Line("WatchAdBtn"));
        Do("wait 2");
        Assert.Null(Line("[ad"));
        Assert.Equal("WatchAdBtn", Line("WatchAdBtn"));
    }

    [Fact]
    public void MoveControlPanelMovesAPieceToAnEmptyNeighbourAndRotatesIt()
    {
        Do("tap StartGameBtn", "wait 1", "tap LevelItem(Clone)");
        // Exactly one MoveItemControlPanel sits under the GamePanel's parent.
        var panel = GamePanel.It.transform.parent.gameObject.GetComponentsInChildren<MoveItemControlPanel>().Single();
        Assert.True(panel.Show(Cell(3, 2)));
        // The buttons are checked after a short wait.
        Do("wait 0.05");
        // For (3,2) only moves are offered, with no rotation. Up is allowed and left is not, in
        // line with the refused left swipe.
        Assert.Null(Line("MoveRotateBtn"));
        Assert.NotNull(Line("MoveUpBtn"));
        Assert.Null(Line("MoveLeftBtn"));
        // Moving down places the pipe at (3,3) and closes the panel.
        Do("tap MoveDownBtn");
        Assert.Equal(5, Cell(3, 3).type);
        Assert.Null(Line("MoveControl"));
        panel.Show(Cell(2, 0));
        // After the panel's rotation, Up on (2,0) is true.
        Do("tap MoveRotateBtn");
        Assert.True(Cell(2, 0).Up);
    }
}
