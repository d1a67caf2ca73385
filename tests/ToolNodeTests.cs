using UnityEngine;
using Xunit;

// Grease trigger boxes: a part four cells long along x (one merged box), touched by the brush.
public class ToolNodeTests : EngineTest
{
    readonly TriggerEventGenerator gen;
    readonly Transform brush;
    int fired;

    public ToolNodeTests()
    {
        var part = Make("Gear", null, typeof(MeshFilter), typeof(MeshRenderer));
        part.GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new(Vector3.zero, new(1, 0.25f, 0.25f)) };
        gen = part.AddComponent<TriggerEventGenerator>();
        gen.OnTrigger.AddListener(() => fired++);
        brush = Make("brush", null, typeof(BoxCollider), typeof(Rigidbody)).transform;
        brush.GetComponent<Rigidbody>().isKinematic = true;
        brush.localScale = Vector3.one * 0.05f;
        brush.position = Vector3.up * 3;
    }

    void Touch(float x)
    {
        brush.position = new(x, 0, 0); EngineHost.Step(2);
        brush.position = Vector3.up * 3; EngineHost.Step(2);
    }

    [Fact]
    public void RegeneratedBoxesCountOnlyOnce()
    {
        gen.GenerateThreadLocking(); EngineHost.Step();
        gen.GenerateThreadLocking(); EngineHost.Step();
        // The four cells make one box; counted once, its touch is the whole threshold.
        Touch(-0.375f);
        Assert.Equal(1, fired);
    }
}
