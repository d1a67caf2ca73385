/*
 * Checks small standalone behaviours one at a time: each is created with Add, given fields through
 * a wiring callback, and driven by EngineHost steps, frame times, mouse position and registered
 * scenes. Results are read from what the behaviour visibly changes: transforms, colours, window
 * limits, active flags, loaded scenes and the engine log. Counted turns UnityEvents into entries
 * in a shared list, so tests can assert which events fired and in what order. Press reaches
 * private button handlers by reflection.
 */
using System.Reflection;
using NextMind.NeuroTags;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Vive.Plugin.SR;
using Xunit;

public class SmallBehaviourTests : EngineTest
{
    /// <summary>
    /// Each invocation appends name to seen, so a list assertion checks both which events fired and
    /// their order.
    /// </summary>
    static UnityEvent Counted(List<string> seen, string name)
    {
        var e = new UnityEvent();
        e.AddListener(() => seen.Add(name));
        return e;
    }

    /// <summary>
    /// Invokes a private parameterless instance method by name.
    /// </summary>
    static void Press(object target, string button) => target.GetType().GetMethod(button, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);

    [Fact]
    public void SmallBehavioursDoTheirWork()
    {
        var seen = new List<string>();
        Add<ToggleFullscreen>("Fs").Toggle();
        Assert.True(Screen.fullScreen);
        var size = Add<EnforceWindowSize>("Size", s => { s.X = 800; s.Y = 600; });
        var lamp = Add<LightChanger>("Lamp", l => l.OnStart = Counted(seen, "lamp"));
        var rot = Add<EasyRotator>("Rot", r => r.axisSpeed = new Vector3(0, 10, 0));
        rot.delayedEvent.AddListener(() => seen.Add("rot"));
        var from = (RectTransform)Make("From", null, typeof(RectTransform)).transform;
        var to = (RectTransform)Make("To", null, typeof(RectTransform)).transform;
        from.sizeDelta = new Vector2(10, 40);
        Add<CopyHeight>("Copy", c => { c.from = from; c.to = to; c.extra = 5; });
        var tilt = Add<TiltWindow>("Tilt");
        // The mouse is put at (1920, 540); the tilt window is expected to end 5° around y.
        EngineHost.SetMouse(new Vector2(1920, 540));
        var picker = Make("Picker", null, typeof(ColorPicker)).GetComponent<ColorPicker>();
        var image = Add<ColorImage>("Image", c => c.picker = picker).GetComponent<Image>();
        var target = Make("Target");
        Add<EnableDisable>("Switch", e => { e.go = target; e.onChanged = Counted(seen, "changed"); }).ChangeState(false);
        Add<IsTorvonoBuild>("Torvono", t => t.isTorvonoBuild = Counted(seen, "torvono"));
        // Only the switch and the build-flag events fire on creation; the lamp and rotator events
        // come later.
        Assert.Equal(new[] { "changed", "torvono" }, seen);
        Assert.False(target.activeSelf);

        var rig = Add<ViveSR_DualCameraRig>("Rig", r => r.DualCameraLeft = Make("Left", null, typeof(Camera)).GetComponent<Camera>());
        rig.DualCameraLeft.transform.position = new Vector3(1, 1, 1);
        var pose = Add<VvieSR_GetCameraPose>("Pose", p => p.offset_x = 0.5f);
        var teszt = Make("Teszt", null, typeof(MeshRenderer));
        teszt.GetComponent<MeshRenderer>().material.color = Color.green;
        var neuro = Add<NeuroMatManager>("Neuro", n => { n.teszt = teszt; n.standardNeuro = new Material(Shader.Find("Neuro")); });
        var stat = Add<NeuroStatGUI>("Stat", s => { s.text = Make("Text", null, typeof(Text)).GetComponent<Text>(); s.GetComponent<NeuroTag>().StimulationRenderers = new[] { teszt }; });

        EngineHost.Step();
        // After one step the enforcer has registered 800×600 as the minimum window size.
        Assert.Equal((800, 600), (MinimumWindowSize.Width, MinimumWindowSize.Height));
        lamp.ChangeToRed();
        lamp.StartClicked();
        picker.CurrentColor = Color.blue;
        Assert.Equal(Color.blue, image.color);
        Press(neuro, "ToggleMatChange");
        Assert.Equal("Neuro (Instance)", teszt.GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.Equal(Color.green, teszt.GetComponent<MeshRenderer>().material.color);
        Assert.NotNull(teszt.GetComponent<NeuroTag>());
        // 0.8734 is expected to be shown as 87.34 %.
        stat.OnConfidenceChanged(0.8734f);
        stat.OnBecameActivated();
        stat.OnMaintainned();

        EngineHost.Step(91);
        var lit = lamp.GetComponent<Light>().color;
        // After 91 steps the lamp is red: its green and blue channels together stay at or below
        // 0.1.
        Assert.InRange(lit.g + lit.b, 0f, 0.1f);
        Assert.Equal(new[] { "changed", "torvono", "lamp", "rot" }, seen);
        // The rotator turns 10° per frame, so its yaw is 10 times the frame count modulo 360.
        Assert.Equal(10f * Time.frameCount % 360f, rot.transform.eulerAngles.y, 2);
        // The target's height is the source height 40 plus the extra 5.
        Assert.Equal(new Vector2(100, 45), to.sizeDelta);
        Assert.Equal(5f, tilt.transform.localEulerAngles.y, 1);
        // The pose is the left camera's x 1 plus offset_x 0.5.
        Assert.Equal(new Vector3(1.5f, 1, 3), pose.transform.position);
        // The pattern allows either decimal separator, whatever the current culture.
        Assert.Matches(@"Confidence: 87[.,]34 ?%\nLast triggered at 0[.,]0\nMaintained: 1[.,]5\nActive: True", stat.text.text);

        UnityEngine.Object.Destroy(size.gameObject);
        EngineHost.Step();
        // Destroying the enforcer resets the minimum size to 0×0.
        Assert.Equal((0, 0), (MinimumWindowSize.Width, MinimumWindowSize.Height));

        float[] fps = { 60, 50, 40, 30 };
        int shown = 0;
        foreach (float f in fps)
        {
            EngineHost.FrameTime = 1f / f;
            shown = StFPS.Counter(2, Time.deltaTime);
        }
        Assert.Equal(50, shown);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DelayedDestroyDeactivatesOrDestroys(bool deactOnly)
    {
        var d = Add<DelayedDestroy>("Temp", x => { x.delay = 0.5f; x.DeactOnly = deactOnly; });
        var go = d.gameObject;
        // The delay is 0.5 s; the object must still be active after 29 frames and gone or inactive
        // after 31.
        EngineHost.Step(29);
        Assert.True(go.activeSelf);
        EngineHost.Step(2);
        // Unity's null check on a destroyed GameObject is true, so only the deactivate-only case
        // keeps a live object.
        Assert.Equal(deactOnly, go != null);
        Assert.False(go != null && go.activeSelf);
    }

    [Fact]
    public void LedsStayOnOrLightAlone()
    {
        var leds = Add<TorvonoLedManager>("Leds", m =>
        {
            m.leds = new[] { 0, 1, 2 }.Select(i => Make("Led" + i, null, typeof(MeshRenderer))).ToArray();
            m.Normal = new Material(Shader.Find("Normal"));
            m.Green = new Material(Shader.Find("Green"));
        });
        // One character per LED: G when it uses the Green material, - otherwise.
        string Lit() => string.Concat(leds.leds.Select(l => l.GetComponent<MeshRenderer>().sharedMaterial == leds.Green ? "G" : "-"));
        leds.SetAllLedOff();
        leds.SetLedGreenStayOn(0);
        leds.SetLedGreenStayOn(2);
        leds.SetLedGreenStayOn(-1);
        // The -1 call neither lights nor clears LEDs 0 and 2.
        Assert.Equal("G-G", Lit());
        leds.SetLedGreen(1);
        // SetLedGreen lights only the given LED and turns the others off.
        Assert.Equal("-G-", Lit());
        leds.SetLedGreen(7);
        // An index past the end leaves every LED off and logs the bad index.
        Assert.Equal("---", Lit());
        Assert.Contains("Invalid index: 7", EngineHost.Log);
    }

    [Fact]
    public void SrWorksManagerOutlivesSceneLoadAndDropsDuplicate()
    {
        // Loading scene 2 adds a second manager, which is expected to be dropped.
        EngineHost.RegisterScene(2, "ViveSR_Sample", () => Add<ViveSR_SRworkManager>("SRwork copy"));
        var first = Add<ViveSR_SRworkManager>("SRwork");
        var loader = Add<ViveSR_LoadSampleScene>("Loader", l => l.SwitchSampleScene = true);
        EngineHost.Step(3);
        Assert.True(loader == null);
        Assert.True(first != null);
        // The first manager survives the scene load under a new name, while the loader object is
        // gone.
        Assert.Equal("[SRwork_FrameWork]", first.name);
        Assert.Null(GameObject.Find("SRwork copy"));
        Assert.Equal("ViveSR_Sample", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void InOrderCollisionEventsFireOnceAndOnlyInTurn()
    {
        var seen = new List<string>();
        var gate = Add<CollisionEvents>("Gate", c => (c.inOrder, c.collisions) = (true, new List<NamedCollisionEvents>
        {
            new NamedCollisionEvents { colliderName = "A", onTriggerEnter = Counted(seen, "A") },
            new NamedCollisionEvents { colliderName = "B", onTriggerEnter = Counted(seen, "B") },
        }));
        // Simulates a trigger entry by a fresh collider with that name.
        void Enter(string name) => gate.gameObject.SendMessage("OnTriggerEnter", Make(name, null, typeof(BoxCollider)).GetComponent<Collider>(), SendMessageOptions.DontRequireReceiver);
        // B before A is ignored; A fires, then B fires in its turn.
        Enter("B");
        Enter("A");
        Enter("B");
        Assert.Equal(new[] { "A", "B" }, seen);
    }

    [Fact]
    public void FollowScriptKeepsItsDistanceFromTheFollowedCamera()
    {
        var eye = Make("Eye", null, typeof(Camera)).GetComponent<Camera>();
        eye.fieldOfView = 20f;
        var window = Add<FollowScript>("Window", f => f.followMe = eye);
        EngineHost.Step(300);
        // The window is expected to settle 1.8 along z from the followed camera at the origin.
        Assert.Equal(1.8f, window.transform.position.z, 2);
        // A tagged main camera appearing later must not change that distance.
        Make("Main", null, typeof(Camera)).tag = "MainCamera";
        EngineHost.Step(300);
        Assert.Equal(1.8f, window.transform.position.z, 2);
    }

    [Fact]
    public void PausedGameKeepsAutoToggledVrOffOnASlowMachine()
    {
        UnityEngine.XR.XRSettings.enabled = false;
        Add<ToggleVR>("Vr", v => v.AutoToggle = true);
        EngineHost.FrameTime = 0.1f;
        Time.timeScale = 0f;
        EngineHost.Step(100);
        // XR is switched off again before the assertion, so a failure does not leave it enabled.
        bool on = UnityEngine.XR.XRSettings.enabled;
        UnityEngine.XR.XRSettings.enabled = false;
        Assert.False(on);
    }

    /// <summary>
    /// Shared scene for the restart tests: tutorial mode with a Controller, a loaded-level handler,
    /// a fade and a follower.
    /// </summary>
    static void TutorialRestartScene()
    {
        GILES.pb_MonoBehaviourSingleton<SavedUser>.instance.isTutorial = true;
        Add<Controller>("Controller", c => c.enabled = false);
        Add<LevelEditorOnLoaded>("Loaded");
        Add<FadeOut>("Fade", f => f.gameObject.AddComponent<MeshRenderer>());
        Add<FollowScript>("Follow");
    }

    [Fact]
    public void GazeRestarterReloadsTheLevelItEnded()
    {
        int loads = 0;
        // Scene 1 counts how many times the editor level is loaded.
        EngineHost.RegisterScene(1, "Editor", () => loads++);
        EngineHost.RegisterScene(2, "Tutorial", () => { });
        TutorialRestartScene();
        var restarter = Add<GazeRestarter>("Restarter", g => g.gameObject.AddComponent<MeshRenderer>());
        EngineHost.Step();
        restarter.OnLevelEnded();
        // Allows up to 900 steps for exactly one reload.
        Assert.True(EngineHost.RunUntil(() => loads == 1, 60 * 15));
    }

    [Fact]
    public void IdleHeadsetReplaysTheLevelOnce()
    {
        var devices = Valve.VR.OpenVR.System.devices;
        // Device 0 is made to look like a headset so its activity level can be changed.
        devices[0] = new Valve.VR.TrackedDevice { deviceClass = Valve.VR.ETrackedDeviceClass.HMD };
        try
        {
            int loads = 0;
            EngineHost.RegisterScene(1, "Editor", () => loads++);
            var box = Make("Box", GILES.pb_Scene.instance.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material;
            TutorialRestartScene();
            var replay = ReplayLogic.instance;
            (replay.UserTimeout, replay.StageStarted, GILES.pb_MonoBehaviourSingleton<SavedUser>.instance.isEditor) = (0.02f, true, false);
            EngineHost.Step(120);
            // Putting the headset on standby lets the idle timeout start the replay.
            devices[0].activityLevel = Valve.VR.EDeviceActivityLevel.k_EDeviceActivityLevel_Standby;
            var alphas = new List<float>();
            Assert.True(EngineHost.RunUntil(() => { alphas.Add(box.color.a); return loads == 1; }, 600));
            Assert.True(alphas.Min() < 0.5f);
            // Alpha is sampled every step; it must dip below 0.5 and never rise before the reload.
            Assert.Equal(alphas.OrderByDescending(a => a), alphas);
        }
        finally
        {
            // Cleared even on failure so later tests see no headset.
            Array.Clear(devices);
        }
    }
}
