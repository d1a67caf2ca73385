/*
 * Drives the hand, grab, gaze and pointer components frame by frame. Each test writes gesture
 * results for the left and right hand into the gesture engine's state, and device entries into the
 * OpenVR device array, then steps the engine host and checks positions, held objects and fired
 * events. Hands builds two linked hands placed three units left and right of the origin. Part
 * builds a small kinematic throwable. Obj adds a component to an inactive object so that its
 * fields are set before the object becomes active.
 */
using GILES;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using ViveHandTracking;
using Xunit;
using AF = Valve.VR.InteractionSystem.Hand.AttachmentFlags;
using BF = System.Reflection.BindingFlags;
using G = ViveHandTracking.GestureType;

// J14 behind the licence window; the device stand-ins' state is set frame by frame.
public class VrInteractionTests : EngineTest
{
	readonly EngineState hands;
	/// <summary>
	/// This array is the OpenVR system's own device list, so entries written here are what the
	/// components read as tracked devices; it is cleared on construction and in Dispose, with index
	/// 0 set to the headset.
	/// </summary>
	readonly TrackedDevice[] dev = OpenVR.System.devices;

	public VrInteractionTests()
	{
		// Creating the GestureProvider first supplies the engine state that P writes hand results
		// into.
		hands = Obj<GestureProvider>().engine.State;
		Array.Clear(dev);
		dev[0] = new TrackedDevice { deviceClass = ETrackedDeviceClass.HMD };
	}

	public override void Dispose() { Array.Clear(dev); base.Dispose(); }

	/// <summary>
	/// Unity calls Awake and OnEnable when the object becomes active, so values set by init are
	/// already in place when they run.
	/// </summary>
	static T Obj<T>(Action<T> init = null, Transform parent = null) where T : Component
	{
		var go = Make(typeof(T).Name, parent);
		go.SetActive(false);
		var c = go.AddComponent<T>();
		init?.Invoke(c);
		go.SetActive(true);
		return c;
	}

	static UnityEvent On(UnityAction a) { var e = new UnityEvent(); e.AddListener(a); return e; }
	static Vector3 V(float x, float y, float z) => new(x, y, z);
	/// <summary>
	/// Vectors count as equal when they are within 0.002 units of each other.
	/// </summary>
	static void Is(Vector3 want, Vector3 got) => Assert.True((want - got).magnitude < 2e-3f, got + "");
	static void At(GameObject g, float x, float y, float z) => Is(V(x, y, z), g.transform.position);
	static void Holds(HackedHand h, GameObject g) => Assert.Equal(g, h.currentAttachedObject);
	static void Step(int n = 1) => EngineHost.Step(n);
	static void Trigger(Component c, Vector3 at) { c.gameObject.AddComponent<BoxCollider>().isTrigger = true; c.transform.position = at; }

	void P(bool left, Vector3 at, int frames = 0, G g = G.Fist)
	{
		var p = new GestureResult { gesture = g, position = at };
		if (left) hands.LeftHand = p; else hands.RightHand = p;
		Step(frames);
	}

	(HackedHand, HackedHand) Hands()
	{
		var h = new HackedHand[2];
		for (int i = 0; i < 2; i++)
		{
			var g = Make(i == 0 ? "LeftHandModelMask" : "RightHandModelMask", null, typeof(ModelRenderer), typeof(HackedHand));
			g.GetComponent<ModelRenderer>().IsLeft = i == 0;
			h[i] = g.GetComponent<HackedHand>();
			(h[i].handType, h[i].dropFive, h[i].onAttachObject, h[i].onDetachObject) = ((SteamVR_Input_Sources)(i + 1), true, new(), new());
			P(i == 0, V(i * 6 - 3, 0, 0));
		}
		(h[0].otherHand, h[1].otherHand) = (h[1], h[0]);
		return (h[0], h[1]);
	}

	static GameObject Part(string name, Vector3 at)
	{
		var part = Make(name, null, typeof(BoxCollider), typeof(Rigidbody), typeof(ThrowableCanDisable));
		part.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
		part.GetComponent<Rigidbody>().isKinematic = true;
		part.transform.position = at;
		return part;
	}

	[Fact]
	public void GrabOffsetHandOverAndReleaseToPickupPose()
	{
		var (l, r) = Hands();
		var part = Part("part", V(0, 1, 1));
		part.transform.rotation = Quaternion.Euler(0, 30, 0);
		part.AddComponent<OffsetHolder>().Offset = V(0.1f, 0, 0);
		var t = part.GetComponent<ThrowableCanDisable>();
		t.attachmentFlags |= AF.SnapOnAttach;
		int picked = 0, dropped = 0;
		t.DelayedOnPickUp = On(() => picked++);
		t.onDetachFromHand.AddListener(() => dropped++);
		Step();
		P(false, V(0, 1, 1.02f), 2);
		Holds(r, part);
		var held = part.transform.position;
		// Worked out: the 0.1 x offset turned 30° about y becomes (0.0866, 0, -0.05), and the hand
		// at (0, 1, 1.02) minus that gives (-0.0866, 1, 1.07).
		At(part, -0.0866f, 1, 1.07f);
		// Holding for 60 frames fires DelayedOnPickUp exactly once.
		P(false, V(0.5f, 1.2f, 0.5f), 60);
		Assert.Equal(1, picked);
		P(false, V(0.5f, 1.2f, 0.5f), 2, G.Five);
		Holds(r, null);
		// Opening the hand (Five) drops the part back at its pickup spot (0, 1, 1) with its 30°
		// yaw kept.
		At(part, 0, 1, 1);
		Assert.Equal(30, part.transform.eulerAngles.y, 2);
		// A fist at the part straight after the release does not grab it within 30 frames.
		P(false, V(0, 1, 1.02f), 30);
		Holds(r, null);
		Step(40);
		// Without SnapOnAttach, the left hand grabbing at held leaves the part at held, and
		// opening that hand elsewhere keeps it there and raises the detach count to 2.
		t.attachmentFlags &= ~AF.SnapOnAttach;
		P(true, held, 1);
		P(false, V(3, 0, 0), 1);
		Holds(l, part);
		Is(held, part.transform.position);
		Assert.Equal(1, dropped);
		P(true, V(-0.5f, 1, 1), 2, G.Five);
		Is(held, part.transform.position);
		Assert.Equal(2, dropped);
	}

	[Fact]
	public void ZoneGazeAndForcedDrop()
	{
		var (l, r) = Hands();
		// The left hand's hover sphere is off. The 0.5-unit PickupHelper box sits at the origin
		// where part a lies, and the hand 0.2 to the side holds a after 110 frames.
		l.useHoverSphere = false;
		Make("iris_position_helper");
		Obj<ControllerToIris>(c => c.enabled = false).lateRepositionOffset = V(0, 0.5f, 0);
		Obj<PickupHelper>().gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
		GameObject a = Part("a", V(0, 0, 0)), c = Part("c", V(0, 0, 2));
		P(true, V(-0.2f, 0, 0), 110);
		Holds(l, a);
		var tc = c.GetComponent<ThrowableCanDisable>();
		tc.attachmentOffsetLeft = Make("grip", c.transform).transform;
		tc.attachmentOffsetLeft.localPosition = V(0, 0.02f, 0);
		tc.attachmentFlags |= AF.SnapOnAttach;
		// With the gaze helper at (0, 0.1, 1), c at z = 2 becomes the left hand's gazeTarget
		// within 30 frames.
		Obj<GazePickupHelper>(g => g.Crosshair = Make("cross").transform).transform.position = V(0, 0.1f, 1);
		Step(30);
		Assert.Equal(c, l.GetComponent<ModelRenderer>().gazeTarget);
		P(true, V(0, 0, 2.005f), 3);
		Holds(l, c);
		// The snapped grip sits 0.02 above c's origin, so with the hand at (0, 0, 2.005) c ends at
		// (0, -0.02, 2.005).
		At(c, 0, -0.02f, 2.005f);
		tc.autoDisableEnableOnDrop = true;
		// ForceDrop(true) disables the throwable at once, and 40 frames later it is enabled again
		// at (0, -0.5, 2).
		tc.ForceDrop(true);
		Assert.False(tc.enabled);
		Step(40);
		Assert.True(tc.enabled);
		At(c, 0, -0.5f, 2);
		var group = Obj<EnableMovingChildren>();
		c.transform.SetParent(group.transform);
		// While the group's children are disabled, the right hand at c does not pick it up;
		// ForceAttach later puts it in the right hand directly.
		group.DisableChildren();
		P(false, c.transform.position, 3);
		Holds(r, null);
		group.EnableChildren();
		Step(2);
		r.DetachObject(c);
		tc.ForceAttach();
		Holds(r, c);
		r.DetachObject(c);
		// After dropping below -11, one frame brings c back to (0, -0.5, 2), the same spot as
		// after the forced drop.
		c.transform.position = V(0, -11, 0);
		Step();
		At(c, 0, -0.5f, 2);
		// A GroundItemResetter trigger placed on c at (5, -3, 5) lifts it above y = -0.6 within
		// two frames.
		Trigger(Obj<GroundItemResetter>(), c.transform.position = V(5, -3, 5));
		Step(2);
		Assert.True(c.transform.position.y > -0.6f);
	}

	[Fact]
	public void DockRingAndWrench()
	{
		var (l, r) = Hands();
		var part = Part("part", V(0, 1, 1));
		int docked = 0, screwed = 0;
		var dock = Obj<LerpToMe>(d => (d.reparent, d.newParent, d.onFinished) = (true, Make("slot").transform, On(() => docked++)));
		dock.transform.position = V(1, 1, 1);
		Step();
		P(false, V(0, 1, 1), 2);
		// After the lerp the part is at the dock (1, 1, 1) and its throwable has been destroyed (a
		// destroyed component compares false), with onFinished raised once.
		dock.DoTheLerp(part);
		Step(40);
		At(part, 1, 1, 1);
		Assert.False(part.GetComponent<ThrowableCanDisable>());
		Assert.Equal(1, docked);
		var shown = Make("shownRing");
		var plier = Obj<SeegerHelper>(s => (s.seegerRing = shown).SetActive(false));
		Trigger(plier, V(0, 0, 0));
		var ring = Part("seeger_ring", V(0.02f, 0, 0));
		Step(3);
		// The ring spawned 0.02 from the plier lies inside its unit trigger box, so within 3
		// frames the ring is destroyed and the shown ring turns on. Trigger() returns true once
		// and false after that.
		Assert.False(ring);
		Assert.True(shown.activeSelf && plier.Trigger());
		Assert.False(plier.Trigger());
		var w = Part("wrench", V(0, 2, 0));
		w.transform.SetParent(Make("screw").transform);
		w.AddComponent<AudioSource>();
		var tw = w.AddComponent<TorqueWrench>();
		tw.helper = Make("helper", w.transform);
		tw.helper2 = Make("aim", tw.helper.transform);
		tw.screwedIn.AddListener(() => screwed++);
		w.GetComponent<ThrowableCanDisable>().DelayedOnPickUp = On(tw.StartMoving);
		Step(30);
		// The first frame grabs the wrench at z = 0.02; the hand then holds at z = 0.3 and wiggles
		// x by ±0.02 for 10 frames, which does not count as screwing.
		for (int k = 0; k < 80; k++)
			P(false, k < 70 ? V(0, 2, k == 0 ? 0.02f : 0.3f) : V(k % 2 * 0.04f - 0.02f, 2, 0.3f), 1);
		Assert.Equal(0, screwed);
		// The hand moves on a circle of radius 0.3 in the x–z plane at height 2, starting at (0,
		// 2, 0.3) where the loop above left it and turning a fixed angle each frame, until
		// screwedIn fires within 80 frames.
		for (int k = 70; k < 150 && screwed == 0; k++)
			P(false, V(Mathf.Sin((70 - k) * 0.1047f) * 0.3f, 2, Mathf.Cos((70 - k) * 0.1047f) * 0.3f), 1);
		Assert.Equal(1, screwed);
		Holds(r, w);
	}

	[Fact]
	public void PosesCopyRestoreSwitch()
	{
		var (l, r) = Hands();
		GameObject f = Make("finger", r.transform), to = Make("to", r.transform), simple = Make("simple", r.transform), hud = Make("hud");
		var skin = Obj<SkinnedMeshRenderer>(null, r.transform);
		simple.SetActive(false);
		var sc = simple.AddComponent<HandCopySimple>();
		(sc.from, sc.to, sc.dontClamp) = (new[] { f }, new[] { f }, new int[0]);
		var anim = Obj<HandAnimHelper>(a => { a.handSimpleCopy = simple; a.handRenderer = skin; var c = a.gameObject.AddComponent<HandCopy>(); (c.from, c.to, c.thumb1, c.thumb2) = (new[] { f }, new[] { to }, new[] { hud }, new[] { hud }); }, r.transform);
		f.transform.localEulerAngles = V(10, 20, 30);
		Step(2);
		// Euler angles read back in 0 to 360, so 350 here stands for -10.
		Is(V(20, 30, 350), to.transform.localEulerAngles);
		r.onAttachObject.AddListener(anim.GrabItem);
		r.onDetachObject.AddListener(anim.SetAnimIdle);
		var part = Part("part", V(0, 1, 1));
		Step();
		P(false, V(0, 1, 1), 2);
		// Grabbing sets the pinch flag, shows the simple copy and disables both HandCopy and the
		// skin; 100 frames of Five after the release reverse all of it.
		Assert.True(anim.GetComponent<Animator>().GetBool("pinch") && simple.activeSelf);
		Assert.False(anim.GetComponent<HandCopy>().enabled || skin.enabled);
		P(false, V(0, 1, 2), 100, G.Five);
		Assert.True(anim.GetComponent<HandCopy>().enabled && skin.enabled && !simple.activeSelf);
		Obj<HandHintSystem>(h => (h.leftNodes, h.rightNodes) = (new GameObject[0], new[] { f }));
		Obj<FingerRestorer>(x => x.leftHud = x.rightHud = hud);
		Step(2);
		f.transform.localEulerAngles = V(60, 0, 0);
		hud.SetActive(false);
		Step(110);
		// Once the hud is inactive for 110 frames, the finger returns to (10, 20, 30), the
		// rotation it had before being set to (60, 0, 0).
		Is(V(10, 20, 30), f.transform.localEulerAngles);
		int v1 = 0;
		Obj<HandSwitcher>(x => x.OnV1 = On(() => v1++));
		// A trigger named V1 placed on the part fires HandSwitcher's OnV1 once.
		Trigger(Obj<TriggerRemoteEvent>(t => t.name = "V1"), part.transform.position);
		Step(2);
		Assert.Equal(1, v1);
	}

	[Fact]
	public void TrackersAndPicker()
	{
		dev[3] = new TrackedDevice { deviceClass = ETrackedDeviceClass.GenericTracker, position = V(1, 1, 1) };
		dev[5] = new TrackedDevice { deviceClass = ETrackedDeviceClass.GenericTracker };
		var slots = new[] { Obj<SteamVR_TrackedObject>(), Obj<SteamVR_TrackedObject>() };
		foreach (var s in slots) s.gameObject.SetActive(false);
		Obj<TrackerSetup>().trackers = slots;
		var tracker = Make("SteamVR_Tracker", null, typeof(SteamVR_TrackedObject));
		int found = 0, selected = 0;
		var iris = Obj<ControllerToIris>(c => (c.controllersTrackers, c.IsNotCosmos) = (new() { tracker }, On(() => found++)));
		Step(40);
		// The two trackers at device indices 3 and 5 fill the two slots in order and activate
		// them, and the iris object moves to tracker 3's position (1, 1, 1).
		Assert.Equal(new[] { 3, 5 }, slots.Select(s => s.gameObject.activeSelf ? (int)s.index : 0));
		At(iris.gameObject, 1, 1, 1);
		var loader = Obj<Image>(i => i.color = Color.clear);
		var hud = Make("hud");
		Trigger(Obj<TrackerHandPicker>(x => (x.selector, x.hudCanvas, x.HandLoader, x.onSelected) = (slots[0].gameObject, hud, loader, On(() => selected++))), V(1, 1, 1));
		slots[0].gameObject.AddComponent<Rigidbody>().isKinematic = true;
		slots[0].gameObject.AddComponent<BoxCollider>();
		Step(90);
		// Nothing happens after 90 frames of overlap, but by 110 frames the hud is shown and
		// onSelected has fired once.
		Assert.False(hud.activeSelf || selected > 0);
		Step(20);
		Assert.True(hud.activeSelf && selected == 1);
	}

	[Fact]
	public void FingerCopyAveragesAcrossZero()
	{
		GameObject f = Make("finger"), to = Make("to"), t = Make("thumb");
		Obj<HandCopy>(c => (c.from, c.to, c.thumb1, c.thumb2) = (new[] { f }, new[] { to }, new[] { t }, new[] { t }));
		for (int k = 0; k < 6; k++)
		{
			// The finger alternates ±1° each frame, and the copied rotation stays within 2° of
			// identity, so -1 read back as 359 does not pull the result away.
			f.transform.localEulerAngles = k % 2 == 0 ? V(1, 0, 1) : V(-1, 0, -1);
			Step();
		}
		Assert.InRange(Quaternion.Angle(Quaternion.identity, to.transform.localRotation), 0, 2);
	}

	[Fact]
	public void VivePointerLineAndOwnGrip()
	{
		var grip = (Dictionary<SteamVR_Input_Sources, int>)typeof(SteamVR_Action_Boolean).GetField("pressed", BF.NonPublic | BF.Instance).GetValue(SteamVR_Actions._default.GrabGrip);
		grip.Clear();
		var vp = Obj<VivePointer>(x => (x.GetComponent<Valve.VR.InteractionSystem.Hand>().handType, x.line, x.maxDistance, x.mask) = (SteamVR_Input_Sources.LeftHand, x.gameObject.AddComponent<LineRenderer>(), 10, ~0));
		int clicks = 0;
		var target = Make("target", null, typeof(BoxCollider), typeof(VivePointerTarget));
		target.GetComponent<VivePointerTarget>().onPointerClick = On(() => clicks++);
		target.transform.position = V(0, 0, 2);
		Step();
		Assert.True(vp.line.enabled);
		// A grip on the right-hand source produces no click, while the same entry on the pointer's
		// own left-hand source clicks once.
		grip[SteamVR_Input_Sources.RightHand] = -1;
		Step();
		grip.Clear();
		Assert.Equal(0, clicks);
		grip[SteamVR_Input_Sources.LeftHand] = -1;
		Step();
		grip.Clear();
		Assert.Equal(1, clicks);
		target.transform.position = V(0, 5, 2);
		Make("wall", null, typeof(BoxCollider)).transform.position = V(0, 0, 2);
		Step();
		// A wall collider now sits between the pointer and the moved target, and the line turns
		// off.
		Assert.False(vp.line.enabled);
	}

	[Fact]
	public void IkTrackingOffWinsOverPendingOn()
	{
		var rig = Make("rig");
		var fik = Make("bone", rig.transform, typeof(DitzelGames.FastIK.FastIKFabric)).GetComponent<DitzelGames.FastIK.FastIKFabric>();
		var tracer = Obj<FastIKTargetTracer>(x => x.target = Make("ikTarget", x.transform), rig.transform);
		tracer.SetTrackingState(true);
		Step(10);
		tracer.SetTrackingState(false);
		Step(60);
		Assert.False(fik.ResolveNow);
		tracer.SetTrackingState(true);
		Step(60);
		// Tracking switched off 10 frames after it was switched on leaves ResolveNow false, and
		// switching it on again later sets it back to true.
		Assert.True(fik.ResolveNow);
	}

	[Fact]
	public void GazeTargetClearsWhenTheRayHitsNothing()
	{
		Hands();
		var gaze = Obj<GazePickupHelper>(g => g.Crosshair = Make("cross").transform);
		var box = Make("box", null, typeof(BoxCollider));
		box.transform.position = V(0, -0.2f, 2);
		Step(3);
		Assert.Equal(box, gaze.target);
		box.transform.position = V(0, 5, 2);
		Step(3);
		// Once the ray hits nothing, the target clears to null instead of keeping the last box.
		Assert.Null(gaze.target);
	}

	[Fact]
	public void PointerClicksOnSelectGesture()
	{
		var es = Obj<EventSystem>();
		var p = Obj<Pointer>(x => { x.gameObject.AddComponent<Camera>(); x.gameObject.AddComponent<LineRenderer>(); (x.eventSystem, x.inputModule, x.interactableMask) = (es, es.gameObject.AddComponent<StandaloneInputModule>(), 1 << 8); });
		Sprite closed = new();
		var ret = Obj<Reticle>(x => (x.pointer, x.circleRenderer, x.closedSprite) = (p, x.gameObject.AddComponent<SpriteRenderer>(), closed));
		var canvas = Obj<Canvas>(c => { c.renderMode = RenderMode.WorldSpace; c.worldCamera = p.GetComponent<Camera>(); c.transform.position = V(0, 0, 2); });
		var answer = Make("answer", Make("Quiz", canvas.transform, typeof(RectTransform)).transform, typeof(RectTransform), typeof(Image), typeof(PointerInteractable));
		((RectTransform)answer.transform).sizeDelta = Vector2.one;
		var box = Make("box", null, typeof(BoxCollider), typeof(PointerInteractable));
		box.layer = 8;
		box.transform.position = V(0, 0, 3);
		int ui = 0, obj = 0;
		var click = typeof(PointerInteractable).GetField("OnClick", BF.NonPublic | BF.Instance);
		((UnityEvent)click.GetValue(answer.GetComponent<PointerInteractable>())).AddListener(() => ui++);
		((UnityEvent)click.GetValue(box.GetComponent<PointerInteractable>())).AddListener(() => obj++);
		Step(2);
		Assert.Null(ret.circleRenderer.sprite);
		P(false, V(0, 0, 0), 1, G.Like);
		// Only the box is on layer 8, the mask's layer. The Like gesture first clicks the canvas
		// answer, and with the canvas off the next frame clicks the box.
		Assert.Equal((1, 0), (ui, obj));
		canvas.gameObject.SetActive(false);
		Step();
		Assert.Equal((1, 1), (ui, obj));
		// The box is centred at z = 3 with a 1-unit collider, so its front face and the reticle
		// sit at z = 2.5, and the reticle shows the closed sprite.
		At(ret.gameObject, 0, 0, 2.5f);
		Assert.Equal(closed, ret.circleRenderer.sprite);
	}

	[Fact]
	public void GazeRestartsTheTutorial()
	{
		SavedUser.instance.isTutorial = true;
		Obj<Controller>(c => c.enabled = false);
		Obj<LevelEditorOnLoaded>();
		Obj<MeshRenderer>().gameObject.AddComponent<FadeOut>();
		var ui = Make("ui");
		Obj<GILES.Interface.pb_PrefabBrowser>(null, Make("panel", ui.transform).transform);
		Obj<TablePositionSetter>();
		var light = Obj<Light>().gameObject;
		var (l, r) = Hands();
		GameObject lh = Make("lhud"), rh = Make("rhud");
		var clips = Enumerable.Range(0, 6).Select(k => AudioClip.Create("c" + k, 4410, 1, 44100, false)).ToArray();
		var tm = Obj<TutorialManager>(t => { t.gameObject.AddComponent<AudioSource>(); (t.tutorial, t.leftHud, t.rightHud, t.modelRenderers) = (clips, lh, rh, new[] { l.GetComponent<ModelRenderer>(), r.GetComponent<ModelRenderer>() }); });
		Obj<GazePickupHelper>(g => g.Crosshair = Make("cross").transform);
		Trigger(Obj<GazeRestarter>(g => { g.gameObject.AddComponent<MeshRenderer>(); g.hide = new GameObject[0]; }), V(0, -0.1f, 3));
		Step(60);
		var aus = tm.GetComponent<AudioSource>();
		Assert.True(EngineHost.RunUntil(() => aus.clip == clips[2], 600));
		l.GetComponent<ModelRenderer>().handSelected = true;
		// Clip 2 starts within 600 frames, and clip 5 plays once the left hand is marked as
		// selected.
		Assert.True(EngineHost.RunUntil(() => aus.clip == clips[5], 1200));
		Assert.True(lh.activeSelf && !rh.activeSelf && light.activeSelf && ui.activeSelf);
		Assert.Equal(2, SavedUser.instance.handTracking);
		Assert.Equal("tutorial", pb_Scene.instance.currentLevelName);
	}

	[Fact]
	public void IdleReplayAndTutorialReturn()
	{
		int editor = 0, tutorial = 0;
		EngineHost.RegisterScene(1, "Editor", () => { editor++; Obj<GazeRestarter>(g => g.gameObject.AddComponent<MeshRenderer>()); });
		EngineHost.RegisterScene(2, "Tutorial", () => tutorial++);
		var box = Obj<MeshRenderer>(null, pb_Scene.instance.transform).material;
		Obj<Controller>(c => c.enabled = false);
		Obj<LevelEditorOnLoaded>();
		var rl = ReplayLogic.instance;
		(rl.UserTimeout, rl.StageStarted, SavedUser.instance.isEditor) = (0.02f, true, false);
		Step(120);
		dev[0].activityLevel = EDeviceActivityLevel.k_EDeviceActivityLevel_Standby;
		Step(150);
		// With UserTimeout at 0.02 and the headset on standby, the material's alpha drops below
		// 0.9 before the editor scene loads, and the load comes 100 frames later.
		Assert.InRange(box.color.a, 0, 0.9f);
		Assert.Equal(0, editor);
		Step(100);
		Assert.Equal(1, editor);
		SavedUser.instance.isTutorial = true;
		var inj = Obj<TutorialInjector>(t => t.ac = AudioClip.Create("hi", 4410, 1, 44100, false));
		UnityEngine.Object.DontDestroyOnLoad(inj.gameObject);
		Step(450);
		// The injector survives scene loads but is destroyed within 450 frames, and OnEnded then
		// loads the Tutorial scene once.
		Assert.False(inj);
		MiscLogicManager.instance.OnEnded.Invoke();
		Step(700);
		Assert.Equal(1, tutorial);
	}
}
