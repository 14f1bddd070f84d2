// Builds the scenes the level's checkpoints load: the puzzle area and the eye door, each under a PuzzleManager.
using System;
using System.Linq;
using Calsavia.ProjectLight;
using Calsavia.ProjectLight.Checkpoints;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.PathFinding;
using Calsavia.ProjectLight.Enemy.Utilities.AnimatorControl;
using Calsavia.ProjectLight.Enemy.Utilities.AnimatorEvents;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Player;
using Calsavia.ProjectLight.Puzzle;
using Calsavia.ProjectLight.Scenes;
using Calsavia.ProjectLight.Tutorial;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using static SceneKit;

public static partial class LevelScenes
{
    // A PuzzleManager whose trigger covers the level from z0 to z1; everything of the area goes below it.
    static Transform Area(string name, float z0, float z1)
    {
        // The trigger is 60 wide and 12 high, centred at y 5, so it covers x −30 to 30 and y −1 to
        // 11. For z0 = −10 and z1 = 81, its center is at z 35.5 and its depth is 91.
        var pm = Make(name, null, typeof(PuzzleManager));
        var area = pm.AddComponent<BoxCollider>();
        area.isTrigger = true;
        area.center = new Vector3(0f, 5f, (z0 + z1) / 2f);
        area.size = new Vector3(60f, 12f, z1 - z0);
        return pm.transform;
    }

    // A floor box between x0..x1 and z0..z1 whose top is at y.
    static void Floor(Transform pm, float x0, float x1, float z0, float z1, float y = 0f)
    {
        // A 1-high box centred half a unit below y has its top at exactly y. For example,
        // Floor(pm, 2, 4, 18.5, 20.5, −1.5) gives a 2 by 2 box centred at (3, −2, 19.5): a pit
        // whose floor is 1.5 below the ground.
        Box("Floor", pm, (x0 + x1) / 2f, y - 0.5f, (z0 + z1) / 2f, x1 - x0, 1f, z1 - z0, false);
    }

    static void AddCheckpoint(Transform pm, int id, float z)
    {
        // This is a full-width strip 3 high and 1 deep. Raising its center by 1.5 puts its bottom
        // on the ground, so it spans y 0 to 3.
        var cp = Box("Checkpoint" + id, pm, 0f, 0f, z, 60f, 3f, 1f, true, typeof(Checkpoint));
        cp.GetComponent<BoxCollider>().center = Vector3.up * 1.5f;
        Set(cp.GetComponent<Checkpoint>(), "m_ID", id);
    }

    static T Across<T>(Transform pm, string name, float z, params object[] fieldsAndValues) where T : Component
    {
        // This is the same strip as a checkpoint, but the object is placed 1.5 up instead of its
        // center being shifted, so it also spans y 0 to 3. The field pairs go straight to the new
        // T.
        return With(Box(name, pm, 0f, 1.5f, z, 60f, 3f, 1f, true, typeof(T)).GetComponent<T>(), fieldsAndValues);
    }

    static Pressureplate Plate(Transform pm, string name, float x, float z, TriggerType type, float y = 0f)
    {
        // The plate is 0.2 thick and centred 0.1 above y, so it lies on a floor whose top is at y,
        // as PlateB does on the pit floor at −1.5.
        return With(Box(name, pm, x, y + 0.1f, z, 2f, 0.2f, 2f, true, typeof(Pressureplate), typeof(Animator)).GetComponent<Pressureplate>(), "m_Type", type);
    }

    static T Listen<T>(GameObject go, TriggerCombination combination, params Trigger[] triggers) where T : TriggerListener
    {
        // A listener already on the object is reused, as with the door whose
        // AnimatorTriggerListener Box already added; otherwise one is added. Each trigger is
        // wrapped in its own TriggerData.
        return With(go.GetComponent<T>() ?? go.AddComponent<T>(), "m_Combination", combination,
            "m_Triggers", triggers.Select(t => With(new TriggerData(), "m_Trigger", t)).ToArray());
    }

    static SoulPodium Podium(Transform pm, string name, float x, float z, int soul, GameObject tutorial = null)
    {
        // The podium is a 1.5-high solid box centred 0.75 up, so it stands on the ground. Its
        // sphere sits 1 above the box's center, 0.25 over its top.
        var go = Box(name, pm, x, 0.75f, z, 1f, 1.5f, 1f, false, typeof(SoulPodium));
        // A given tutorial object is used as is, and the podium is marked as a tutorial podium.
        // Without one, a bare hint object is made 2 above the podium and the flag is false.
        return With(go.GetComponent<SoulPodium>(), "m_SoulPrefab", s_Soul, "m_TakeSoulEffectPrefab", s_TakeSoul,
            "m_Sphere", At(name + "Sphere", go.transform, 0f, 1f, 0f, typeof(MeshRenderer)), "m_SoulIDToGive", soul,
            "m_TutorialObject", tutorial ?? At(name + "Hint", go.transform, 0f, 2f, 0f), "m_IsTutorialPodium", tutorial != null,
            "m_Data", With(new SoulData(), "m_Offset", new Vector3(0f, 1.5f, 0f)));
    }

    // A text box that faces the camera and steps up on SetNextText.
    static BaseTutorialElement Tutorial(Transform pm, string name, float x, float z, int elements, int requirements, params Type[] extra)
    {
        // The extra component types are added after BaseTutorialElement on the same object, 2.5
        // above the ground.
        var go = At(name, pm, x, 2.5f, z, new[] { typeof(BaseTutorialElement) }.Concat(extra).ToArray());
        // m_InitialRequirements is true only for a positive count: the select tutorial passes 1
        // and the others pass 0.
        return With(go.GetComponent<BaseTutorialElement>(), "m_ObjectToMove", Make(name + "Text", go.transform, typeof(RectTransform)),
            "m_Elements", elements, "m_MovementIncrease", new Vector3(0f, 0.5f, 0f), "m_InitialRequirements", requirements > 0,
            "m_InitialRequirementsCounter", requirements);
    }

    // An entity on a kinematic body with an agent and a model child (animator and its event receivers).
    static GameObject Creature(Transform pm, string name, float x, float z, Type[] parts, params Type[] model)
    {
        // The caller's parts come first, then an agent and a capsule. The Rigidbody set kinematic
        // on the next line is not in this list, so this line relies on a part bringing one.
        var go = At(name, pm, x, 0f, z, parts.Concat(new[] { typeof(NavMeshAgent), typeof(CapsuleCollider) }).ToArray());
        go.GetComponent<Rigidbody>().isKinematic = true;
        var cap = go.GetComponent<CapsuleCollider>();
        cap.center = new Vector3(0f, 0.9f, 0f);
        // A capsule 1.8 high centred at 0.9 spans y 0 to 1.8, standing on the creature's pivot.
        cap.height = 1.8f;
        cap.radius = 0.4f;
        go.GetComponent<NavMeshAgent>().stoppingDistance = 1f;
        // The child is named Model because MakeHusk finds it by that name to hang the spine joint
        // under it.
        Make("Model", go.transform, new[] { typeof(Animator) }.Concat(model).ToArray()).GetComponent<Animator>().AddEvent("movementSpeed", "Step", 0.8f);
        return go;
    }

    static T MakeHusk<T>(Transform pm, string name, float x, float z) where T : Husk
    {
        var go = Creature(pm, name, x, z, new[] { typeof(T), typeof(HuskRoamState), typeof(PossessedHuskState) },
            typeof(HuskAnimatorController), typeof(HuskAnimatorEvents));
        go.tag = "Husk";
        // The joint goes 1.3 up inside the Model child that Creature made.
        At("Spine_03_joint", go.transform.Find("Model"), 0f, 1.3f, 0f);
        With(go.GetComponent<HuskRoamState>(), "m_MaxDistance", 1f, "m_MaxRoamingDistance", 1f);
        With(go.GetComponent<PossessedHuskState>(), "m_RunSpeed", 5f, "m_WalkSpeed", 3f, "m_RunDistanceTreshold", 8f);
        // Husks start in ROAMING and move at 1 there and at 3 in SPECIAL.
        return With(go.GetComponent<T>(), "m_DefaultState", StateType.ROAMING,
            "m_MovementSpeeds", new[] { new StateFloatPair(StateType.ROAMING, 1f), new StateFloatPair(StateType.SPECIAL, 3f) });
    }

    // A beast that hears (and with a VisualTargetDetector sees) within range; its states enter by alertness.
    static GameObject Beast<T>(Transform pm, string name, float x, float z, float range, Type events, params Type[] parts) where T : AggressiveEntity
    {
        // T and the hearing detector come first, then the caller's detectors and states. The
        // animator controller and the given events type go on the Model child.
        var go = Creature(pm, name, x, z, new[] { typeof(T), typeof(HearingTargetDetector) }.Concat(parts).ToArray(), typeof(BeastAnimatorController), events);
        go.GetComponent<CapsuleCollider>().radius = 0.6f; // its pounce stops at the agent's stopping distance (1 m), touching the player
        // Alertness and aggression fall by 0.05 and aggression rises by 0.5. Speeds climb from 2
        // on patrol to 6 when attacking.
        With(go.GetComponent<T>(), "m_MaxPounceDistance", 4f, "m_JawAttachPoint", At("Jaw", go.transform, 0f, 1.2f, 0.8f).transform,
            "m_AlertnessDecline", 0.05f, "m_AggressionDecline", 0.05f, "m_AggressionIncrease", 0.5f, "m_MovementSpeeds", new[]
            {
                new StateFloatPair(StateType.PATROLLING, 2f), new StateFloatPair(StateType.SEARCHING, 3f),
                new StateFloatPair(StateType.CHASING, 5f), new StateFloatPair(StateType.ATTACKING, 6f)
            });
        // Each state gets its threshold from its type: 0.05 for a BaseLookState, 0.3 for a
        // BaseSearchState and 0.5 for any other.
        foreach (var s in go.GetComponents<AggressiveEntityState>())
        {
            Set(s, "m_AlertnessTreshold", s is BaseLookState ? 0.05f : s is BaseSearchState ? 0.3f : 0.5f);
        }
        // Every detector on the body gets the same range and an all-layer ray mask. The shadow
        // beast therefore hears and sees to 10, and the bat beast hears to 15.
        foreach (var d in go.GetComponents<BaseTargetDetector>())
        {
            With(d, "m_MaxRange", range, "m_RaycastLayers", All);
        }
        // The ears sit 0.6 apart at y 1.5.
        With(go.GetComponent<HearingTargetDetector>(), "m_LeftEar", At("LeftEar", go.transform, -0.3f, 1.5f, 0f).transform,
            "m_RightEar", At("RightEar", go.transform, 0.3f, 1.5f, 0f).transform);
        return go;
    }

    static void BuildPuzzles()
    {
        // The puzzle area runs from z −10 to 81, where the eye door area begins.
        var pm = Area("PuzzleManager_Puzzles", -10f, 81f);
        Floor(pm, -30f, 30f, -10.5f, 18.5f);
        // The strip from z 18.5 to 20.5 is laid in three parts so that x 2 to 4 can drop to −1.5,
        // forming the pit that holds PlateB.
        Floor(pm, -30f, 2f, 18.5f, 20.5f);
        Floor(pm, 2f, 4f, 18.5f, 20.5f, -1.5f);
        Floor(pm, 4f, 30f, 18.5f, 20.5f);
        Floor(pm, -30f, 30f, 20.5f, 81.5f);
        AddCheckpoint(pm, 0, 0f);

        // Souls, husks and their tutorials
        var soulTutorial = Tutorial(pm, "SoulTutorial", -2f, 4f, 0, 0);
        // The first podium's tutorial events advance the soul tutorial's text.
        Set(Podium(pm, "SoulPodium1", -2f, 5f, 1, soulTutorial.gameObject), "m_TutorialEvents", On(soulTutorial.SetNextText));
        Podium(pm, "SoulPodium2", 2f, 5f, 2);
        var huskTutorial = Tutorial(pm, "HuskTutorial", -2f, 11f, 2, 0);
        // The select tutorial starts with one requirement, and it advances when the selected husk
        // changes.
        var selectTutorial = Tutorial(pm, "SelectTutorial", 2f, 11f, 0, 1, typeof(TutorialInputListener));
        Set(selectTutorial.GetComponent<TutorialInputListener>(), "m_ChangeSelectedHuskEvent", On(selectTutorial.SetNextText));
        var tutorialHusk = MakeHusk<TutorialHusk>(pm, "TutorialHusk", 0f, 11f);
        // Possessing, ordering and swapping the tutorial husk each advance the husk tutorial's
        // text.
        foreach (var e in new[] { "m_PossessEvent", "m_OrderEvent", "m_SwapEvent" })
        {
            Set(tutorialHusk, e, On(huskTutorial.SetNextText));
        }
        MakeHusk<Husk>(pm, "Husk", 0f, 15f);

        // Pressure plates, a block and each kind of trigger listener
        var plateA = Plate(pm, "PlateA", -3f, 20f, TriggerType.HOLD);
        // PlateB sits in the pit at x 3, z 19.5, 1.5 below the ground.
        var plateB = Plate(pm, "PlateB", 3f, 19.5f, TriggerType.HOLD, -1.5f);
        var plateC = Plate(pm, "PlateC", 0f, 23f, TriggerType.PRESS);
        var block = Box("Block", pm, 3f, 0.75f, 16f, 1.5f, 1.5f, 1.5f, false, typeof(MovableBlockController), typeof(Animator));
        block.tag = "Block";
        Make("Dust", Make("EffectParent", block.transform).transform, typeof(ParticleSystem));
        var door = Box("AnimatorDoor", pm, -8f, 1.5f, 20f, 2f, 3f, 0.3f, false, typeof(AnimatorTriggerListener));
        // The door starts inactive, opens on PlateA and closes when PlateC fires.
        With(Listen<AnimatorTriggerListener>(door, TriggerCombination.ANY, plateA), "m_IsActive", false, "m_CloseDoorTrigger", With(new TriggerData(), "m_Trigger", plateC));
        door.GetComponent<Animator>().AddEvent("IsActive", "Open", 1f);
        // The portal listens to PlateB alone.
        Listen<Portal>(Box("Portal", pm, 8f, 1.5f, 20f, 2f, 3f, 0.3f, false, typeof(MeshRenderer), typeof(Portal)), TriggerCombination.ANY, plateB);
        var lighter = Listen<CustomEventTriggerListener>(At("BrazierLighter", pm, 6f, 0f, 23f), TriggerCombination.ANY, plateC);
        // The brazier's SetActive is registered as the listener's callback, so the brazier's
        // active state follows the value the listener passes.
        lighter.RegisterForTrigger(At("Brazier", lighter.transform, 0f, 0f, 0f, typeof(BraizerSoundStarter)).SetActive);
        Set(lighter, "m_IsActive", false);
        // SOME with 2 required means that any two of the three plates light the rune.
        With(Listen<UglyHackGlowPPTListener>(At("GlowRune", pm, 0f, 3.5f, 25.5f, typeof(MeshRenderer)), TriggerCombination.SOME, plateA, plateB, plateC), "m_TriggersRequired", 2, "m_IsActive", false);
        var gate = Box("Gate", pm, 0f, 1.5f, 26f, 60f, 3f, 1f, false, typeof(MeshRenderer));
        // ALL needs both PlateA and PlateB, and m_StayTriggered keeps the gate open afterwards.
        // Turning off the gate's own collider and renderer clears the full-width wall at z 26.
        With(Listen<DoorClass>(gate, TriggerCombination.ALL, plateA, plateB), "m_StayTriggered", true,
            "m_CollidersToDisable", new Collider[] { gate.GetComponent<BoxCollider>() }, "m_RenderersToDisable", new Renderer[] { gate.GetComponent<MeshRenderer>() });

        // Beasts: rubble that sounds under the player, a bat beast that hears, a shadow beast that patrols and sees
        var rubble = Box("Rubble", pm, -6f, 0.25f, 36f, 4f, 0.5f, 4f, true, typeof(DefaultTrigger));
        // Both the player and husks set off the rubble.
        Set(rubble.GetComponent<DefaultTrigger>(), "m_Tags", new[] { "Player", "Husk" });
        // The rubble's own trigger drives its sound emitter at intensity 30.
        With(Listen<SoundEmitterTriggerListener>(rubble, TriggerCombination.ANY, rubble.GetComponent<DefaultTrigger>()), "m_IsActive", false, "m_Intensity", 30f);
        var bat = Beast<BatBeast>(pm, "BatBeast", -16f, 38f, 15f, typeof(BatBeastAnimatorEvents), typeof(BaseIdleState), typeof(BatBeastLookState),
            typeof(BatBeastSearchState), typeof(BaseAttackState), typeof(BatBeastChaseState));
        // The animator events sit on the Model child. Passing true lets GetComponentInChildren
        // find them even while that child is inactive.
        Set(bat.GetComponentInChildren<BatBeastAnimatorEvents>(true), "m_TargetDetector", bat.GetComponent<HearingTargetDetector>());
        // Three nodes form a triangle, named from Pathnode 1.
        var nodes = new[] { new Vector3(14f, 0f, 34f), new Vector3(18f, 0f, 40f), new Vector3(14f, 0f, 46f) }
            .Select((v, i) => At("Pathnode " + (i + 1), pm, v.x, v.y, v.z, typeof(Pathnode)).GetComponent<Pathnode>()).ToArray();
        for (int i = 0; i < nodes.Length; i++)
        {
            // The modulo closes the ring: with three nodes, i = 2 links node 3 to node 1 and makes
            // node 3 the previous of node 1.
            nodes[i].SetNext(nodes[(i + 1) % nodes.Length]);
            nodes[(i + 1) % nodes.Length].SetPrevious(nodes[i]);
        }
        var shadow = Beast<ShadowBeast>(pm, "ShadowBeast", 14f, 34f, 10f, typeof(ShadowBeastAnimatorEvents), typeof(VisualTargetDetector),
            typeof(BasePatrolState), typeof(BaseLookState), typeof(BaseSearchState), typeof(BaseAttackState), typeof(BaseChaseState));
        // The shadow beast patrols by default, starting at the first node.
        Set(shadow.GetComponent<ShadowBeast>(), "m_DefaultState", StateType.PATROLLING);
        Set(shadow.GetComponent<BasePatrolState>(), "m_StartNode", nodes[0]);
        // The eyes sit 1.5 up and 0.6 forward, with a 120-degree view angle.
        With(shadow.GetComponent<VisualTargetDetector>(), "m_SearchOrigin", At("Eyes", shadow.transform, 0f, 1.5f, 0.6f).transform, "m_ViewAngle", 120f);

        // Second checkpoint, a wall to strafe, the camera triggers and sequence, husk release and streaming
        AddCheckpoint(pm, 1, 50f);
        Box("Wall", pm, -5f, 1.5f, 56f, 1f, 3f, 8f, false, typeof(MeshRenderer));
        // From z 58 the camera offset becomes 9 up and 7 back.
        Across<CameraOffsetTrigger>(pm, "CameraOffset", 58f, "m_NewOffset", new Vector3(0f, 9f, -7f));
        // The area trigger's depth is widened to 6, so it covers z 61 to 67. Entering sets 16 up
        // and 6 back; leaving restores the base scene's 12 up and 10 back.
        Across<CameraAreaTrigger>(pm, "CameraArea", 64f, "m_EntryInformation", With(new OffsetInformation(), "m_NewOffset", new Vector3(0f, 16f, -6f)),
            "m_ExitInformation", With(new OffsetInformation(), "m_NewOffset", new Vector3(0f, 12f, -10f))).GetComponent<BoxCollider>().size = new Vector3(60f, 3f, 6f);
        var sequence = Across<CameraSequenceTrigger>(pm, "CameraSequence", 69f);
        // The points are local to the trigger at (0, 1.5, 69), so in the area's coordinates they
        // land at (0, 8, 60) and (0, 8, 66).
        Set(sequence, "m_Sequencepoints", new[] { At("SequencePoint1", sequence.transform, 0f, 6.5f, -9f).transform, At("SequencePoint2", sequence.transform, 0f, 6.5f, -3f).transform });
        // The end strip lies 6 beyond the trigger, at z 75, and restores the default 12 up and 10
        // back.
        Set(Box("CameraSequenceEnd", sequence.transform, 0f, 0f, 6f, 60f, 3f, 1f, true, typeof(CameraSequenceEnd)).GetComponent<CameraSequenceEnd>(), "m_EndOffset", new Vector3(0f, 12f, -10f));
        Across<HuskReleaseTrigger>(pm, "HuskRelease", 77f, "m_ReleaseAll", true);
        // The eye door scene is loaded from z 79, before the player reaches its area at z 81.
        Across<LoadSceneTrigger>(pm, "LoadEyeDoor", 79f, "m_ScenesToLoad", new[] { SceneNames[2] });
    }

    static void BuildEyeDoor()
    {
        // The eye door floor starts at z 80.5, overlapping the last unit of the puzzle floor,
        // which ends at 81.5.
        var pm = Area("PuzzleManager_EyeDoor", 81f, 120f);
        Floor(pm, -30f, 30f, 80.5f, 120.5f);
        AddCheckpoint(pm, 2, 84f);
        // Once the player passes z 88 the puzzle scene is unloaded; checkpoint 2 at z 84 lies
        // before this point.
        Across<LoadSceneTrigger>(pm, "UnloadPuzzles", 88f, "m_ScenesToUnload", new[] { SceneNames[1] });
        Across<CameraOverrideTrigger>(pm, "CameraOverride", 95f, "m_Position", new Vector3(0f, 9f, -9f), "m_LookAt", new Vector3(0f, 2f, 12f));
        // This override is made with At, not Box, so it has no trigger collider; it is activated
        // through the progress event below.
        var finale = With(At("FinaleCamera", pm, 0f, 0f, 106f, typeof(CameraOverrideTrigger)).GetComponent<CameraOverrideTrigger>(),
            "m_Position", new Vector3(8f, 5f, -4f), "m_LookAt", new Vector3(0f, 3f, 6f));
        // Get reads the private event. Clearing its runtime listeners first means that rebuilding
        // this scene leaves one Activate listener rather than adding another.
        var progress = (UnityEvent)Get(EventManager.Instance, "m_ProgressEvents");
        progress.RemoveAllListeners();
        progress.AddListener(finale.Activate);

        // The eye door's podium: an orb per soul, a sphere above; it rises with three souls
        var stand = At("EyeDoorPodium", pm, 0f, 0f, 100f).transform;
        At("Sphere", stand, 0f, 2.5f, 0f, typeof(MeshRenderer));
        // Raising the center by 0.4 puts the 0.8-high box on the ground, spanning y 0 to 0.8.
        var podium = Box("Podium", stand, 0f, 0f, 0f, 1.2f, 0.8f, 1.2f, false, typeof(EyeDoorPodium)).GetComponent<EyeDoorPodium>();
        podium.GetComponent<BoxCollider>().center = new Vector3(0f, 0.4f, 0f);
        // For i = 0, 1 and 2 the orbs sit at x −0.4, 0 and 0.4, on top of the podium box.
        With(podium, "m_SoulLaserPrefab", s_Laser, "m_SoulLaserHitPrefab", s_LaserHit, "m_MoveToPosition", new Vector3(0f, 0.9f, 0f),
            "m_Renderers", Enumerable.Range(0, 3).Select(i => At("Orb" + i, podium.transform, (i - 1f) * 0.4f, 0.8f, 0f, typeof(MeshRenderer)).GetComponent<Renderer>()).ToArray());
        // This podium gives soul 3, and its activation lights orb index 2, the one at x 0.4.
        var third = Podium(pm, "SoulPodium3", 4f, 92f, 3);
        ((UnityEvent)Get(third, "m_ActivateEvents")).AddListener(() => podium.LightOrb(2));

        // The eye: its -right faces the way the player comes
        var eye = At("EyeDoor", pm, 0f, 0f, 112f, typeof(EyeDoorController));
        // A yaw of 270 turns local right (1, 0, 0) into (0, 0, 1), so −right points toward −z.
        eye.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
        // From the eye at z 112, the detect range reaches back to z 87 along the path and the kill
        // range to z 104.
        With(eye.GetComponent<EyeDoorController>(), "m_KillRange", 8f, "m_DetectRange", 25f);
        var container = At("EyeContainer", eye.transform, 0f, 3f, 0f).transform;
        Make("Iris", container, typeof(MeshRenderer));
        Make("LaserBeam2", container, typeof(MeshRenderer));
        Make("LaserCharge", container, typeof(ParticleSystem));
        Make("LaserSphere", eye.transform, typeof(MeshRenderer));
        // After the 270 yaw, the frame's 8-unit local depth spans x −4 to 4, across the path.
        Box("DoorFrame", eye.transform, 0f, 2.5f, 0f, 1f, 5f, 8f, false, typeof(MeshRenderer));
    }

    /// <summary>
    /// Wraps one action in a new UnityEvent for fields that take an event, such as the tutorial
    /// events.
    /// </summary>
    static UnityEvent On(UnityAction action)
    {
        var e = new UnityEvent();
        e.AddListener(action);
        return e;
    }
}
