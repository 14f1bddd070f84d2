// Builds the MainMenu, Credits and PrototypeFinish scenes as the editor would have laid them out.
using System;
using Calsavia.ProjectLight.Credits;
using Calsavia.ProjectLight.Menu;
using Calsavia.ProjectLight.UI;
using UnityEngine;
using UnityEngine.Events;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;
using static SceneKit;

public static class MenuScenes
{
    static void MainCamera()
    {
        // Each of these scenes gets its own camera tagged MainCamera.
        Make("Main Camera", null, typeof(Camera)).tag = "MainCamera";
    }

    static Transform Group(Transform parent, string name, float x)
    {
        // Groups differ only by their x offset: the main buttons sit at 0, the submenus at 300 and
        // the confirm buttons at 600.
        var g = Make(name, parent).transform;
        g.localPosition = new Vector3(x, 0f, 0f);
        return g;
    }

    static Transform Fader(Transform parent)
    {
        return Make("Fader", parent, typeof(ImageFader)).transform;
    }

    public static void BuildMainMenu()
    {
        MainCamera();
        var c = Make("Canvas", null, typeof(MenuFunctions)).transform;
        // Set returns the component, so mf carries the base level scene name and also supplies
        // every handler below.
        var mf = Set(c.GetComponent<MenuFunctions>(), "m_Level", LevelScenes.SceneNames[0]);
        Make("Title", c, typeof(Image));
        Make("SelectCircle", c, typeof(Image));
        var main = Group(c, "MainButtons", 0f);
        Ui<Button>(main, "Continue", mf.OnContinue);
        Ui<Button>(main, "NewGame", mf.OnNewGame);
        Ui<Button>(main, "LoadGame", mf.OnLoadGame);
        Ui<Button>(main, "Options", mf.OnOptions);
        Ui<Button>(main, "Credits", mf.OnCredits);
        Ui<Button>(main, "Exit", mf.OnExit);
        Ui<Button>(main, "Newsletter", mf.OnNewsLetter);
        Ui<Button>(main, "Feedback", mf.Feedback);
        var ng = Group(c, "NewGameButtons", 300f);
        var lg = Group(c, "LoadGameButtons", 300f);
        for (int i = 0; i < 3; i++)
        {
            // The loop variable is copied because the lambdas capture the variable, not its value.
            // Capturing i itself would make every slot call its handler with 3.
            int slot = i;
            var n = Ui<SaveLoadButton>(ng, "NewGameSlot" + i, () => mf.OnNewGameSelect(slot));
            // Only the new-game buttons get the used-slot sprites; the load buttons get only their
            // type.
            n.m_Type = GameButtonType.NEWGAME;
            n.m_ImageOverride = new Sprite { name = "UsedSlot" };
            n.m_ImageHoverOverride = new Sprite { name = "UsedSlotHover" };
            Ui<SaveLoadButton>(lg, "LoadGameSlot" + i, () => mf.OnLoadGameSelect(slot)).m_Type = GameButtonType.LOADGAME;
        }
        Ui<Button>(ng, "NewGameBack", mf.OnReturnToMenu);
        Ui<Button>(lg, "LoadGameBack", mf.OnReturnToMenu);
        var op = Group(c, "OptionsButtons", 300f);
        Option<Slider>(op, "SoundVolume", mf.OnVolumeChanged);
        Option<Slider>(op, "MusicVolume", mf.OnMusicVolumeChanged);
        Option<Slider>(op, "MasterVolume", mf.OnMasterVolumeChanged);
        Option<ResolutionSlider>(op, "Resolution", mf.OnResolutionChanged);
        Option<GraphicsQualitySlider>(op, "Quality", mf.OnQualityChanged);
        Option<FullscreenCheckbox>(op, "Fullscreen", mf.OnFullscreenChanged);
        Ui<Button>(op, "OptionsBack", mf.OnReturnToMenu);
        Ui<Button>(Group(c, "CreditsButtons", 300f), "CreditsBack", mf.OnReturnToMenu);
        var cf = Group(c, "ConfirmButtons", 600f);
        // Yes calls OnNewGamePure; No returns to the menu like the other back buttons.
        Ui<Button>(cf, "Yes", mf.OnNewGamePure);
        Ui<Button>(cf, "No", mf.OnReturnToMenu);
        Fader(c);
        // The particles and the character are made outside the canvas.
        var dust = Make("MenuParticles", null, typeof(ParticleSystem), typeof(ParticleMovement)).GetComponent<ParticleMovement>();
        dust.MoveSpeedX = 1;
        dust.RotationSpeedY = 10;
        Make("MenuCharacter", null, typeof(Animator), typeof(RandAnimator));
    }

    public static void BuildCredits()
    {
        MainCamera();
        Make("CreditsController", null, typeof(Creditscontroller));
        // The credits text lives under a bare Canvas object.
        var text = Make("CreditsText", Make("Canvas").transform, typeof(Text)).GetComponent<Text>();
        text.text = "Project Light by Calsavia";
    }

    public static void BuildPrototypeFinish()
    {
        MainCamera();
        var c = Make("PrototypeMenu", null, typeof(PrototypeFinishMenu)).transform;
        // The menu's own component supplies all three button handlers.
        var pm = c.GetComponent<PrototypeFinishMenu>();
        Make("SelectionCircle", c, typeof(Image));
        var g = Group(c, "PrototypeButtons", 0f);
        Ui<Button>(g, "Feedback", pm.Feedback);
        Ui<Button>(g, "Newsletter", pm.Newsletter);
        Ui<Button>(g, "MainMenu", pm.LoadMenu);
        Fader(c);
    }
}
