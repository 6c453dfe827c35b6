using System;
using UnityEngine;
using Xunit;

// The engine stand-in's state (objects, time, scenes) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of the tests: each starts with no objects and time at zero.</summary>
public abstract class EngineTest : IDisposable
{
    protected EngineTest()
    {
        EngineLoop.Reset();
    }

    public virtual void Dispose()
    {
        EngineLoop.Reset();
    }
}
