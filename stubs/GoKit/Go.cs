// Small replacement for the GoKit tween library (not GoKit's code): Go.to tweens float and Color members linearly on scaled frame time.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public abstract class AbstractGoTween
{
    public object target { get; protected set; }
    public float duration { get; protected set; }
    internal Action<AbstractGoTween> onComplete;
    internal bool killed;
}

public class GoTween : AbstractGoTween
{
    readonly List<(string name, object end)> props;
    MemberInfo[] members;
    object[] from;
    float elapsed;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        props = new List<(string, object)>(config.props);
    }

    public GoTween setOnCompleteHandler(Action<AbstractGoTween> onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    // Start values are read on the first tick; returns true once the duration has passed.
    internal bool Tick(float dt)
    {
        if (members == null)
        {
            members = new MemberInfo[props.Count];
            from = new object[props.Count];
            for (int i = 0; i < props.Count; i++)
            {
                members[i] = Member(target.GetType(), props[i].name) ?? throw new MissingMemberException(target.GetType().Name, props[i].name);
                from[i] = Get(members[i]);
            }
        }
        elapsed += dt;
        float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
        for (int i = 0; i < props.Count; i++)
        {
            object v = props[i].end is Color c
                ? Color.LerpUnclamped((Color)from[i], c, t)
                : (object)(Convert.ToSingle(from[i]) + ((float)props[i].end - Convert.ToSingle(from[i])) * t);
            Type mt = members[i] is PropertyInfo p ? p.PropertyType : ((FieldInfo)members[i]).FieldType;
            Set(members[i], mt == v.GetType() ? v : Convert.ChangeType(v, mt));
        }
        return t >= 1;
    }

    static MemberInfo Member(Type t, string name)
    {
        const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        for (; t != null; t = t.BaseType)
        {
            var m = (MemberInfo)t.GetProperty(name, flags) ?? t.GetField(name, flags);
            if (m != null) return m;
        }
        return null;
    }

    object Get(MemberInfo m) => m is PropertyInfo p ? p.GetValue(target) : ((FieldInfo)m).GetValue(target);

    void Set(MemberInfo m, object v)
    {
        if (m is PropertyInfo p) p.SetValue(target, v);
        else ((FieldInfo)m).SetValue(target, v);
    }
}

public class GoTweenConfig
{
    internal readonly List<(string name, object end)> props = new List<(string, object)>();

    public GoTweenConfig floatProp(string propertyName, float endValue)
    {
        props.Add((propertyName, endValue));
        return this;
    }

    public GoTweenConfig colorProp(string propertyName, Color endValue)
    {
        props.Add((propertyName, endValue));
        return this;
    }
}

public static class Go
{
    static readonly List<GoTween> tweens = new List<GoTween>();

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var t = new GoTween(target, duration, config);
        tweens.Add(t);
        return t;
    }

    public static void killAllTweensWithTarget(object target)
    {
        foreach (var t in tweens) if (ReferenceEquals(t.target, target)) t.killed = true;
        tweens.RemoveAll(t => t.killed);
    }

    // Run by the engine's frame loop with the scaled frame time.
    internal static void Update(float dt)
    {
        foreach (var t in tweens.ToArray())
        {
            if (t.killed) continue;
            // A tween on a destroyed Unity object is dropped silently.
            if (t.target is UnityEngine.Object o && o == null) { t.killed = true; continue; }
            try
            {
                if (!t.Tick(dt)) continue;
                t.killed = true;
                t.onComplete?.Invoke(t);
            }
            catch (Exception e) { t.killed = true; Engine.LogException(e); }
        }
        tweens.RemoveAll(t => t.killed);
    }

    internal static void Clear() => tweens.Clear();
}
