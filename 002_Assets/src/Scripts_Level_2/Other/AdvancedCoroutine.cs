/*
 * Runs an enumerator as a coroutine on the given owner and stores the latest yielded value in
 * result. A null enumerator starts nothing and leaves coroutine null.
 */
using UnityEngine;
using System.Collections;

public class AdvancedCoroutine
{
    public Coroutine coroutine { get; private set; }
    public object result { get; private set; }

    private IEnumerator target;

    public AdvancedCoroutine(MonoBehaviour owner, IEnumerator target)
    {
        this.target = target;
        if (target != null)
        {
            coroutine = owner.StartCoroutine(Run());
        }
    }

    private IEnumerator Run()
    {
        while (target.MoveNext())
        {
            result = target.Current;
            yield return result;
        }
    }
}
