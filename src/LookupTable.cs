/*
 * A ScriptableObject that holds prefabs with integer weights and picks one at random, in
 * proportion to its weight. It draws an integer and walks the list, summing weights until the
 * running total reaches the draw.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

public class LookupTable : ScriptableObject {
    [Serializable]
    public class GameObjectWeightPair {
        public GameObject GameObject;
        public int RelativeWeight;
    }

    public List<GameObjectWeightPair> Table;

    // Uses a relative weight system, so weights don't have to be normalized.
    // Make sure they're all greater than zero.

    public GameObject GetRandomGameObjectByProbability {
        get {
            if(Table == null) {
                UnityTool.Fail("This lookup table is empty.", this);
                return null;
            }

            // The integer Random.Range excludes its maximum, so the draw runs from 1 to the weight
            // sum inclusive. With weights 1 and 3 (sum 4), a draw of 1 picks the first entry and 2
            // to 4 pick the second.
            int randomValue = UnityEngine.Random.Range(1, GetSumOfWeights + 1);

            int thresholdSum = 0;
            foreach(GameObjectWeightPair pair in Table) {
                thresholdSum += pair.RelativeWeight;

                if(randomValue <= thresholdSum) {
                    return pair.GameObject;
                }
            }

            // Reached when the draw exceeds the total; for example, all-zero weights give Range(1,
            // 1), which yields 1 against a sum of 0.
            UnityTool.Fail("Logic error in LookupTable - randomValue exceeded the sum of all weights. Check that your table doesn't have only empty values.", this);

            return null;
        }
    }

    public int GetSumOfWeights {
        get {
            int sum = 0;
            Table.ForEach(x => sum += x.RelativeWeight);
            return sum;
        }
    }
}
