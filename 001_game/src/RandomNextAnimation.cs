/*
 * Picks a weighted random index on each state entry and writes it, plus one, to "transitionIndex".
 * Awake builds running sums of the weights once, and the pick searches them.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomNextAnimation : StateMachineBehaviour
{
    public List<float> probabilities = new List<float>();

    private float[] probabilitiesSum;
    private int count;

    void Awake()
    {
        count = probabilities.Count;

        if (count <= 0)
        {
            return;
        }

        probabilitiesSum = new float[count];
        probabilitiesSum[0] = probabilities[0];
        for (int i = 1; i < count; i++)
        {
            // Running sums, e.g. weights [1,3,2] give [1,4,6].
            probabilitiesSum[i] = probabilitiesSum[i - 1] + probabilities[i];
        }
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        OnState(animator);
    }

    private void OnState(Animator animator)
    {
        // With no weights, the parameter is left unchanged.
        if (count <= 0)
        {
            return;
        }

        // With sums [1,4,6], a pick of 3.5 first falls below 4, so index 1 is chosen and
        // transitionIndex is set to 2.
        float pickValue = Random.Range(0, probabilitiesSum[count - 1]);
        int pickIndex = 0;
        for (int i = 0; i < count; i++)
        {
            if (pickValue < probabilitiesSum[i])
            {
                pickIndex = i;
                break;
            }
        }

        animator.SetInteger("transitionIndex", pickIndex + 1);
    }

}
