// Builds the level: the base scene (player, camera, pause menu, checkpoints) and the scenes its checkpoints load.
using System;
using System.Linq;
using Calsavia.ProjectLight;
using Calsavia.ProjectLight.Checkpoints;
using Calsavia.ProjectLight.Controller;
using Calsavia.ProjectLight.Game;
using Calsavia.ProjectLight.Menu;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.UI;
using UnityEngine;
using UnityEngine.Events;
using Image = UnityEngine.UI.Image;
using static SceneKit;

public static partial class LevelScenes
{
    // The base scene first, then the scenes its checkpoints load.
    public static readonly string[] SceneNames = { "Level", "Level_Puzzles", "Level_EyeDoor" };

    /// <summary>
    /// Converting -1 to a LayerMask sets all 32 bits, so every mask assigned from All matches every
    /// layer.
    /// </summary>
    static readonly LayerMask All = -1;
    /// <summary>
    /// These are filled by BuildBase and read by the podium and eye door builders, so the base
    /// scene must be built before any checkpoint scene. Being static, they stay set across later
    /// builds.
    /// </summary>
    static GameObject s_Soul, s_TakeSoul, s_Laser, s_LaserHit;

    public static void Build(string sceneName)
    {
        // Only the first two names are tested, so any other name, not just the third, builds the
        // eye door scene.
        if (sceneName == SceneNames[0])
        {
            BuildBase();
        }
        else if (sceneName == SceneNames[1])
        {
            BuildPuzzles();
        }
        else
        {
            BuildEyeDoor();
        }
    }

    // Sets serialised fields by name: field, value, field, value...
    static T With<T>(T target, params object[] fieldsAndValues)
    {
        // The pairs are read two at a time. An odd count makes the last i + 1 read run past the
        // array, and a non-string at an even index fails the cast.
        for (int i = 0; i < fieldsAndValues.Length; i += 2)
        {
            Set(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        }
        // Returning the target lets one With call be passed as a value inside another, as the
        // SoulData and TriggerData arrays do.
        return target;
    }

    static GameObject At(string name, Transform parent, float x, float y, float z, params Type[] components)
    {
        var go = Make(name, parent, components);
        // The position is local to the parent; with a null parent it is the world position.
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static GameObject Box(string name, Transform parent, float x, float y, float z, float sx, float sy, float sz, bool trigger, params Type[] components)
    {
        var go = At(name, parent, x, y, z, components);
        // The collider's size is in local units and stays centred on the object. A box of height
        // sy placed at y therefore spans y − sy/2 to y + sy/2, unless a caller moves its center.
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(sx, sy, sz);
        box.isTrigger = trigger;
        return go;
    }

    static GameObject Fx(string name)
    {
        return Prefab(name, typeof(ParticleSystem), typeof(ParticleSystemRenderer));
    }

    static CheckpointData Cp(int id, string scene)
    {
        // Each checkpoint built here loads exactly one scene.
        return new CheckpointData { m_ID = id, m_ScenesToLoad = new[] { scene } };
    }

    static void BuildBase()
    {
        // The prefab fields are set first because the player components below and the later scenes
        // refer to them.
        s_Soul = Prefab("Soul", typeof(SoulController), typeof(MeshRenderer));
        s_Soul.GetComponent<Rigidbody>().useGravity = false;
        // With no gravity and a drag of 6, the soul's body stays where it is pushed and slows
        // quickly.
        s_Soul.GetComponent<Rigidbody>().drag = 6f;
        With(s_Soul.GetComponent<SoulController>(), "m_Acceleration", 60f, "m_MaxDistance", 2f);
        s_TakeSoul = Fx("TakeSoulEffect");
        s_Laser = Prefab("SoulLaser", typeof(MeshRenderer));
        Make("Beam", s_Laser.transform, typeof(MeshRenderer));
        s_LaserHit = Fx("SoulLaserHit");
        var line = Prefab("TrajectoryLine", typeof(LineRenderer));
        line.transform.localPosition = new Vector3(0f, 1.5f, 0.5f);
        var rock = Prefab("Rock", typeof(ThrowableRock), typeof(SphereCollider));
        rock.GetComponent<SphereCollider>().radius = 0.15f;
        rock.GetComponent<SphereCollider>().enabled = false;

        var root = Make("BaseSceneParentObject").transform;
        var p = Make("Player", root, typeof(PlayerController), typeof(PlayerInputHandler), typeof(PlayerSoulsController),
            typeof(PlayerHuskController), typeof(PlayerThrowableController), typeof(RagdollController));
        p.tag = "Player";
        // At z −50 the player starts south of the puzzle area, whose trigger begins at z −10.
        p.transform.position = new Vector3(0f, 0f, -50f);
        p.GetComponent<CapsuleCollider>().center = Vector3.up;
        var body = Make("Body", p.transform, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
        foreach (var bone in new[] { "Ragdoll_Hips", "Ragdoll_Head" })
        {
            // The head bone sits 1.7 and the hips 1 above the player's pivot.
            var b = At(bone, p.transform, 0f, bone.EndsWith("Head") ? 1.7f : 1f, 0f, typeof(Rigidbody), typeof(SphereCollider));
            // Layer 9 is the only layer in the mask given to the RagdollController below, so these
            // bones are what it looks for.
            b.layer = 9;
            b.GetComponent<SphereCollider>().radius = 0.2f;
        }
        With(p.GetComponent<PlayerController>(), "m_DeathEffectPrefab", Fx("DeathEffect"), "m_DeathExplosionPrefab", Fx("DeathExplosion"),
            "m_BoneSmokeEffect", Fx("BoneSmoke"), "m_CharacterRenderer", body, "m_BlockOffset", 1.3f,
            "m_BlockAcceleration", 5f, "m_BlockStopAcceleration", 5f);
        // For i = 0, 1 and 2 the soul offsets come out at x −1, 0 and 1, each 2 up and 0.5 behind.
        With(p.GetComponent<PlayerSoulsController>(), "m_SoulPrefab", s_Soul, "m_SoulDatas", Enumerable.Range(0, 3)
            .Select(i => With(new SoulData(), "m_Offset", new Vector3(i - 1f, 2f, -0.5f))).ToArray());
        With(p.GetComponent<PlayerHuskController>(), "m_SoulLinkPrefab", Fx("SoulLink"), "m_SoulSwapPrefab", Fx("SoulSwap"),
            "m_SoulswapReversePrefab", Fx("SoulSwapReverse"), "m_HuskStopEffectPrefab", Fx("HuskStopEffect"), "m_Renderers", new Renderer[] { body },
            "m_AttachToTransform", At("SoulAttach", p.transform, 0f, 1.5f, 0f).transform,
            "m_Materials", new[] { new Material(), new Material(), new Material(), new Material() }, "m_GroundMask", All, "m_WallMask", All);
        With(p.GetComponent<PlayerThrowableController>(), "m_RockPrefab", rock, "m_RockTargetEffectPrefab", Fx("RockTarget"),
            "m_TrajectoryLinePrefab", line, "m_GroundMask", All, "m_WallMask", All,
            "m_MinThrowRange", 5f, "m_MaxThrowRange", 12f, "m_AimSpeed", 10f);
        // 1 << 9 is 512, a mask with only layer 9 set.
        Set(p.GetComponent<RagdollController>(), "m_LayersToLookFor", (LayerMask)(1 << 9));
        var anim = p.GetComponent<Animator>();
        anim.AddEvent("movementSpeed", "Step", 0.35f);
        anim.AddEvent("Throw", "Throw", 0.3f);
        anim.AddEvent("huskInfuse", "BeamActive", 0.5f);

        var cam = Make("Main Camera", root, typeof(Camera), typeof(CameraController));
        cam.tag = "MainCamera";
        // This offset of 12 up and 10 back is the one that the camera area exit and the camera
        // sequence end restore in the puzzle scene.
        Set(cam.GetComponent<CameraController>(), "m_Offset", new Vector3(0f, 12f, -10f));
        // The fader and its canvas are made outside BaseSceneParentObject.
        Make("Fader", Make("FadeCanvas").transform, typeof(ImageFader));

        // The GameController has no parent, so it is not under BaseSceneParentObject either.
        var gc = Make("GameController", null, typeof(CheckpointController), typeof(GameStateController), typeof(PlayerMenuController), typeof(InGameFunctions));
        // Checkpoints 0 and 1 load the puzzle scene and checkpoint 2 loads the eye door scene.
        // These IDs match the ones AddCheckpoint gives the trigger strips in those scenes.
        Set(gc.GetComponent<CheckpointController>(), "m_Checkpoints", new[] { Cp(0, SceneNames[1]), Cp(1, SceneNames[1]), Cp(2, SceneNames[2]) });
        // Three sprites, one for each of the three checkpoints above.
        With(gc.GetComponent<GameStateController>(), "m_IsAdditive", true, "m_CheckpointSprites", new[] { new Sprite(), new Sprite(), new Sprite() });
        var ig = gc.GetComponent<InGameFunctions>();
        // The pause, load and options menus all hang under this one panel, and each control is
        // wired to an InGameFunctions handler.
        var panel = Make("PausePanel", gc.transform, typeof(Image)).transform;
        Make("SelectCircle", panel, typeof(Image));
        var menu = Make("PauseMenu", panel).transform;
        Ui<Button>(menu, "Resume", ig.OnResume);
        Ui<Button>(menu, "LoadGame", ig.OnLoadgame);
        Ui<Button>(menu, "Options", ig.OnOptions);
        Ui<Button>(menu, "ExitToMenu", ig.OnExitToMenu);
        Ui<Button>(menu, "ExitToDesktop", ig.OnExitToDesktop);
        var load = Make("LoadGameMenu", panel).transform;
        Ui<CheckpointSlider>(load, "Checkpoint");
        Ui<Button>(load, "LoadBack", ig.OnReturnToMenu);
        var options = Make("OptionsMenu", panel).transform;
        Option<Slider>(options, "SoundVolume", ig.OnSoundVolumeChanged);
        Option<Slider>(options, "MusicVolume", ig.OnMusicVolumeChanged);
        Option<Slider>(options, "MasterVolume", ig.OnMasterVolumeChanged);
        // This back button calls the same handler as the load menu's back button.
        Ui<Button>(options, "OptionsBack", ig.OnReturnToMenu);
        var screen = Make("CheckpointLoadScreen", gc.transform, typeof(Image)).transform;
        Set(gc.GetComponent<PlayerMenuController>(), "m_CheckpointImage", Make("CheckpointImage", screen, typeof(Image)).GetComponent<Image>());
    }
}
