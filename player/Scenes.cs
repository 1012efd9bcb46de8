// The host's part that Unity's scene files hold: the objects of each scene, which script sits on
// which, and how their fields and prefabs are linked, as the editor would link them.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each entry maps a name that SceneManager.LoadScene may be given to the method that builds
    /// that scene's objects. Player.Start calls this before loading StartScene.
    /// </summary>
    public static void Register()
    {
        Engine.Scenes["StartScene"] = StartScene;
        Engine.Scenes["GameScene"] = GameScene;
        Engine.Scenes["LevelEditor"] = LevelEditor;
    }

    /// <summary>
    /// Builds the main menu under one canvas. The full-screen Menu image holds the title and the
    /// buttons, which are stacked 150 apart from y 200 down to y -250 around the screen centre.
    /// MainMenuScene on the canvas gets the Menu and the first three buttons through its fields.
    /// </summary>
    static void StartScene()
    {
        var canvas = Canvas();
        var menu = Img("Menu", canvas, 0, 0, 1080, 1920).transform;
        Label("Title", menu, 0, 500, "Pipes");
        var main = canvas.gameObject.AddComponent<MainMenuScene>();
        main.CloseAnimTarget = menu;
        main.StartGameBtn = Btn("StartGameBtn", menu, 0, 200, "Start Game");
        main.StartCustomGameBtn = Btn("StartCustomGameBtn", menu, 0, 50, "Custom Game");
        main.EditorLevelBtn = Btn("EditorLevelBtn", menu, 0, -100, "Level Editor");
        // The ad button is kept in no field. Its RewardedAdsButton sits on the same object as its
        // Image and Button, since Btn returns the Button on the image's object.
        Btn("WatchAdBtn", menu, 0, -250, "Watch Ad").gameObject.AddComponent<RewardedAdsButton>();
        canvas.gameObject.AddComponent<BannerAds>();
        // The audio player is made at the root and then moved under the inactive Prefabs holder,
        // so MainMenuScene gets it as a prefab to copy, not as an object that runs in the scene.
        var audio = new GameObject("AudioPlayer");
        audio.transform.parent = Prefabs();
        main.AudioPlayerPrefab = audio.AddComponent<AudioPlayer>();
        // DefaultAudio gets a fresh AudioItem, so the prefab's field is not left null.
        main.AudioPlayerPrefab.DefaultAudio = new AudioItem();
    }

    /// <summary>
    /// Builds the game screen under one canvas: the board with its pipes, the level list with its
    /// settings panel, the game-over panel, the guide and the move controls. Each panel that starts
    /// hidden is wired first and deactivated last. GamePanel reaches the game-over panel and the
    /// guide through its fields.
    /// </summary>
    static void GameScene()
    {
        var canvas = Canvas();
        var prefabs = Prefabs();
        var game = Node("Game", canvas, 0, 0, 1080, 1920);
        var panel = game.AddComponent<GamePanel>();
        panel.ItemCompute = game.AddComponent<ItemCompute>();
        // The full-screen board image takes no raycasts, so a press on empty board space isn't
        // caught by it.
        panel.ShowPanel = Img("Board", game.transform, 0, 0, 1080, 1920, false).transform;
        var board = panel.ShowPanel;
        panel.LevelTitleT = Label("LevelTitle", board, 0, 860, "");
        panel.TimeT = Label("Time", board, 0, 780, "");
        // The cast holds because Node gives every object a RectTransform.
        panel.EnterItem = (RectTransform)Img("Inlet", board, 0, 620, 100, 100, false).transform;
        panel.Content = Node("Content", board, 0, -60, 1040, 1260).transform;
        panel.Content.gameObject.AddComponent<GridLayoutGroup>();
        // The pipe prefab sits under the inactive holder and catches raycasts. The three copies on
        // the board below catch none and start inactive, so while shown they never catch the
        // pointer.
        panel.ItemNewPrefab = Item("Item", prefabs, true);
        panel.DragTipsItem = Item("DragTip", board, false);
        panel.DragCurrentPosTipsItem = Item("DropTip", board, false);
        panel.MoveAnimTarget = Item("MoveCopy", board, false);
        // The pause button is level with the level title at y 860, 440 right of centre.
        panel.pauseBtn = Btn("PauseBtn", board, 440, 860, "Pause");
        panel.pauseBtnsPanel = Img("PauseMenu", board, 0, 0, 1080, 1920).transform;
        panel.backSelectLevelBtn = Btn("PauseBackBtn", panel.pauseBtnsPanel, 0, 150, "Levels");
        panel.rePlayBtn = Btn("PauseReplayBtn", panel.pauseBtnsPanel, 0, 0, "Replay");
        panel.continueBtn = Btn("PauseContinueBtn", panel.pauseBtnsPanel, 0, -150, "Continue");

        var select = Node("LevelSelect", canvas, 0, 0, 1080, 1920).AddComponent<LevelSelectPanel>();
        select.CloseAnimTarget = Img("LevelList", select.transform, 0, 0, 1080, 1920).transform;
        select.Content = Node("LevelContent", select.CloseAnimTarget, 0, 200, 1000, 800).transform;
        // Cells are 200 by 200 in a 1000 by 800 area; with no spacing or padding that is five
        // cells across and four down.
        select.Content.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(200, 200);
        select.BackStartSceneBtn = Btn("ListBackBtn", select.CloseAnimTarget, -300, -700, "Back");
        select.SettingBtn = Btn("SettingBtn", select.CloseAnimTarget, 300, -700, "Settings");
        select.LevelSelectItemPrefab = LevelItem(prefabs);
        // The settings panel is a child of the level list, so hiding the list hides it too. It is
        // deactivated once wired and is reached through SettingPanel.
        var settings = Img("Settings", select.transform, 0, 0, 1080, 1920).gameObject;
        var setting = settings.AddComponent<GameSetting>();
        setting.musicCloseToggle = Tog("MusicMute", settings.transform, -300, 300);
        setting.musicVolumeSlider = Sld("MusicVolume", settings.transform, 150, 300);
        setting.sfxCloseToggle = Tog("SfxMute", settings.transform, -300, 100);
        setting.sfxVolumeSlider = Sld("SfxVolume", settings.transform, 150, 100);
        setting.ExitBtn = Btn("SettingsCloseBtn", settings.transform, 0, -200, "Close");
        select.SettingPanel = settings;
        settings.SetActive(false);

        // The game-over panel is a full-screen raycast target. It starts inactive, and GamePanel
        // reaches it through GameOverPanel.
        var over = Img("GameOver", canvas, 0, 0, 1080, 1920).gameObject.AddComponent<GameOverPanel>();
        over.AnimTarget = Node("Result", over.transform, 0, 0, 800, 800).transform;
        over.OverT = Label("OverText", over.AnimTarget, 0, 250, "Level complete");
        over.TimeT = Label("TimeText", over.AnimTarget, 0, 150, "");
        over.backSelectLevelBtn = Btn("OverBackBtn", over.AnimTarget, 0, 0, "Levels");
        over.rePlayBtn = Btn("OverReplayBtn", over.AnimTarget, 0, -150, "Replay");
        over.continueBtn = Btn("OverContinueBtn", over.AnimTarget, 0, -300, "Next");
        panel.GameOverPanel = over;
        over.gameObject.SetActive(false);

        // Nothing under the guide catches raycasts: the Guide node has no image, and its images
        // and its label have raycast off. The guide therefore never catches the pointer itself.
        var guide = Node("Guide", canvas, 0, 0, 1080, 1920).AddComponent<GuideManager>();
        guide.ItemPoint = Img("ItemPoint", guide.transform, 0, 0, 200, 200, false);
        guide.TipTs = Label("Tip", guide.transform, 0, 800, "");
        guide.ClickEffect = Img("ClickEffect", guide.transform, 0, 0, 100, 100, false);
        panel.GuideManager = guide;
        guide.gameObject.SetActive(false);

        var move = Node("MoveControl", canvas, 0, 0, 1080, 1920).AddComponent<MoveItemControlPanel>();
        // Center has no size and holds every move button, so moving it carries the whole ring. The
        // close button sits at its middle, the arrows 200 out on each side, and rotate 120 up and
        // to the right.
        move.Center = Node("Center", move.transform, 0, 0, 0, 0).transform;
        move.closeBtn = Btn("MoveCloseBtn", move.Center, 0, 0, "X");
        move.rotateBtn = Btn("MoveRotateBtn", move.Center, 120, 120, "Rotate");
        move.upBtn = Btn("MoveUpBtn", move.Center, 0, 200, "Up");
        move.rightBtn = Btn("MoveRightBtn", move.Center, 200, 0, "Right");
        move.downBtn = Btn("MoveDownBtn", move.Center, 0, -200, "Down");
        move.leftBtn = Btn("MoveLeftBtn", move.Center, -200, 0, "Left");
        move.MoveAnimTarget = Item("MoveControlCopy", move.transform, false);
        move.gameObject.SetActive(false);
    }

    /// <summary>
    /// Builds the level editor. The level list starts shown; the editing grid, the cell panel and
    /// the add-level panel are each deactivated once their fields are wired, and EditorItemScene
    /// reaches them through its fields.
    /// </summary>
    static void LevelEditor()
    {
        var canvas = Canvas();
        var prefabs = Prefabs();
        var scene = Node("Editor", canvas, 0, 0, 1080, 1920).AddComponent<EditorItemScene>();
        var list = Img("LevelSelect", scene.transform, 0, 0, 1080, 1920).transform;
        scene.SelectPanel = list.gameObject;
        scene.LevelBtnContent = Node("LevelBtnContent", list, 0, 300, 1000, 1000).transform;
        // Level buttons are 200 by 150, and the add button is the grid's first child.
        scene.LevelBtnContent.gameObject.AddComponent<GridLayoutGroup>().cellSize = new Vector2(200, 150);
        scene.AddOneLevelBtn = Btn("AddLevelBtn", scene.LevelBtnContent, 0, 0, "+");
        // The back button is kept in no field. Its click goes straight to BackMainMenuScene, wired
        // here rather than by a script.
        Btn("MenuBtn", list, 0, -700, "Back").onClick.AddListener(scene.BackMainMenuScene);
        // The level button prefab is an image under the inactive holder with a child label named
        // Text. Its Button is added last and kept as LevelBtnPrefab.
        var levelBtn = Img("LevelBtn", prefabs, 0, 0, 200, 150).gameObject;
        Label("Text", levelBtn.transform, 0, 0, "");
        scene.LevelBtnPrefab = levelBtn.AddComponent<Button>();

        var editor = Img("EditorPanel", scene.transform, 0, 0, 1080, 1920).transform;
        scene.EditorPanel = editor.gameObject;
        scene.CurrentLevelT = Label("LevelTitle", editor, 0, 860, "");
        scene.SaveLevelDataBtn = Btn("SaveBtn", editor, 300, 860, "Save");
        scene.CancleEditorBtn = Btn("CancelBtn", editor, -300, 860, "Cancel");
        scene.EnterItem = (RectTransform)Img("Inlet", editor, 0, 670, 100, 100, false).transform;
        scene.EditoringItemContent = Node("Cells", editor, 0, -20, 1040, 1260).transform;
        // The editor keeps the cell grid's layout component as a field, as well as its transform.
        scene.gridLayout = scene.EditoringItemContent.gameObject.AddComponent<GridLayoutGroup>();
        // The cell prefab catches raycasts, so its clicks reach EditoringItem.OnPointerClick,
        // which opens the cell panel on that cell.
        scene.EditoringItemPrefab = Cell("Cell", prefabs, true);
        // These four toggles sit 250 apart on one row. EditorItemPanel.SetType reads them through
        // EditorItemScene.It.
        scene.UseDefaultTog = Tog("UseDefault", editor, -400, -760);
        scene.DefaultRotateTog = Tog("DefaultRotate", editor, -150, -760);
        scene.DefaultDragTog = Tog("DefaultDrag", editor, 100, -760);
        scene.DefaultMoveTog = Tog("DefaultMove", editor, 350, -760);
        editor.gameObject.SetActive(false);

        var cellPanel = Img("CellPanel", scene.transform, 0, 0, 1080, 1920).gameObject.AddComponent<EditorItemPanel>();
        var p = cellPanel.transform;
        // Six buttons, Type0 to Type5, are placed 150 apart and centred, so x runs -375, -225,
        // -75, 75, 225, 375. Button i is labelled i, and EditorItemPanel turns a click on it into
        // type i; type 0 shows an empty cell.
        cellPanel.TypeBtns = Enumerable.Range(0, 6).Select(i => Btn("Type" + i, p, -375 + i * 150, 500, i.ToString())).ToArray();
        // The preview takes no raycasts, so a tap on it never reaches its own OnPointerClick,
        // which would open the cell panel on the preview.
        cellPanel.Preview = Cell("Preview", p, false);
        cellPanel.RotateBtn = Btn("CellRotateBtn", p, 0, 100, "Rotate");
        cellPanel.RotateTog = Tog("CanRotate", p, -300, -100);
        cellPanel.DragTog = Tog("CanDrag", p, 0, -100);
        cellPanel.MoveTog = Tog("CanMove", p, 300, -100);
        cellPanel.OkBtn = Btn("CellOkBtn", p, 200, -300, "OK");
        cellPanel.CancelBtn = Btn("CellCancelBtn", p, -200, -300, "Cancel");
        scene.EditorItemPanel = cellPanel;
        cellPanel.gameObject.SetActive(false);

        var add = Img("AddLevelPanel", scene.transform, 0, 0, 1080, 1920).gameObject.AddComponent<AddNewLevelPanel>();
        add.WidthInput = Field("Width", add.transform, 0, 200);
        add.HeightInput = Field("Height", add.transform, 0, 50);
        add.OkBtn = Btn("AddOkBtn", add.transform, 200, -150, "OK");
        add.CancelBtn = Btn("AddCancelBtn", add.transform, -200, -150, "Cancel");
        scene.AddNewLevelPanel = add;
        add.gameObject.SetActive(false);
    }

    // A screen-space overlay canvas centred on the screen, with the scene's EventSystem.
    static Transform Canvas()
    {
        // Each scene gets a new EventSystem with its canvas. The canvas node is centred on the
        // screen and screen-sized, so every child position below is an offset from the screen
        // centre; a button at (0, 200) sits 200 above it.
        new GameObject("EventSystem").AddComponent<EventSystem>();
        return Node("Canvas", null, Engine.Width / 2, Engine.Height / 2, Engine.Width, Engine.Height).transform;
    }

    // Prefabs are assets, not scene objects: an inactive holder keeps them out of play.
    static Transform Prefabs()
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        return holder.transform;
    }

    static GameObject Node(string name, Transform parent, float x, float y, float w, float h)
    {
        // The parent is set before the local position. The parent setter keeps the world position,
        // so a local position set first would be converted into the parent's space.
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.parent = parent;
        rt.localPosition = new Vector3(x, y, 0);
        rt.sizeDelta = new Vector2(w, h);
        return go;
    }

    static Image Img(string name, Transform parent, float x, float y, float w, float h, bool raycast = true)
    {
        var image = Node(name, parent, x, y, w, h).AddComponent<Image>();
        // Images catch raycasts unless the caller passes false.
        image.raycastTarget = raycast;
        return image;
    }

    static Text Label(string name, Transform parent, float x, float y, string text)
    {
        // Labels are 600 by 80 and never catch raycasts, so a press on a button's label is left to
        // the button's image.
        var label = Node(name, parent, x, y, 600, 80).AddComponent<Text>();
        label.text = text;
        label.raycastTarget = false;
        return label;
    }

    static Button Btn(string name, Transform parent, float x, float y, string label)
    {
        // A button is an image with the Button on the same object and its text in a child named
        // Label.
        var button = Img(name, parent, x, y, 240, 100).gameObject.AddComponent<Button>();
        Label("Label", button.transform, 0, 0, label);
        return button;
    }

    static Toggle Tog(string name, Transform parent, float x, float y)
    {
        // Toggles, sliders and fields are bare images of fixed size with the control on them; they
        // get no child graphics.
        return Img(name, parent, x, y, 120, 80).gameObject.AddComponent<Toggle>();
    }

    static Slider Sld(string name, Transform parent, float x, float y)
    {
        return Img(name, parent, x, y, 400, 60).gameObject.AddComponent<Slider>();
    }

    static InputField Field(string name, Transform parent, float x, float y)
    {
        return Img(name, parent, x, y, 400, 100).gameObject.AddComponent<InputField>();
    }

    // The pipe prefab: only its root image catches raycasts.
    static ItemNew Item(string name, Transform parent, bool raycast)
    {
        // The root image catches raycasts only when raycast is true; the icon and the three flag
        // marks never do. The marks sit 35 in from the corners: rotate at top left, drag at top
        // right and move at bottom right.
        var root = Img(name, parent, 0, 0, 100, 100, raycast).gameObject;
        var item = root.AddComponent<ItemNew>();
        item.CG = root.AddComponent<CanvasGroup>();
        // ItemNew's icon field is not public, so it is set by reflection. If ItemNew has no
        // non-public instance field named icon, GetField gives null and this line throws.
        typeof(ItemNew).GetField("icon", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(item, Img("Icon", root.transform, 0, 0, 100, 100, false));
        item.CanRotateGo = Img("RotateMark", root.transform, -35, 35, 30, 30, false).gameObject;
        item.CanDragGo = Img("DragMark", root.transform, 35, 35, 30, 30, false).gameObject;
        item.CanMoveGo = Img("MoveMark", root.transform, 35, -35, 30, 30, false).gameObject;
        // A copy that takes no raycasts starts inactive. The raycasting prefab stays active itself
        // and is kept out of play by its inactive holder, so Instantiate, which copies activeSelf,
        // gives active clones.
        if (!raycast)
        {
            root.SetActive(false);
        }
        return item;
    }

    static EditoringItem Cell(string name, Transform parent, bool raycast)
    {
        // An editor cell has the same parts as Item's pipe but no CanvasGroup. Its icon is public,
        // and the cell is never deactivated here.
        var cell = Img(name, parent, 0, 0, 100, 100, raycast).gameObject.AddComponent<EditoringItem>();
        cell.icon = Img("Icon", cell.transform, 0, 0, 100, 100, false);
        cell.CanRotateGo = Img("RotateMark", cell.transform, -35, 35, 30, 30, false).gameObject;
        cell.CanDragGo = Img("DragMark", cell.transform, 35, 35, 30, 30, false).gameObject;
        cell.CanMoveGo = Img("MoveMark", cell.transform, 35, -35, 30, 30, false).gameObject;
        return cell;
    }

    static LevelSelectItem LevelItem(Transform prefabs)
    {
        // The level item's root image carries the Button and catches raycasts. The number label
        // sits 30 above centre, and the best-time label below it starts hidden.
        var root = Img("LevelItem", prefabs, 0, 0, 180, 180);
        var item = root.gameObject.AddComponent<LevelSelectItem>();
        item.img = root;
        item.btn = root.gameObject.AddComponent<Button>();
        item.text = Label("Number", root.transform, 0, 30, "");
        item.lockImg = Img("Lock", root.transform, 0, 0, 60, 60, false);
        item.TimeT = Label("Best", root.transform, 0, -50, "");
        item.TimeT.gameObject.SetActive(false);
        return item;
    }
}
