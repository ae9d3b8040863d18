using UnityEngine;

public class RandomHelper
{
  public static void SetRandomSeed()
  {
    //System randomizer is very bad at generating different set of numbers after every app start.
    //Time must be included to generate large number
    int seed = System.DateTime.Now.Year;
    // Even values multiply and odd ones add; an hour, minute or second of 0 resets the seed to 0
    // before later steps. Large products wrap around.
    if (System.DateTime.Now.Hour % 2 == 0)
    {
      seed *= System.DateTime.Now.Hour;
    } else
    {
      seed += System.DateTime.Now.Hour;
    }
    if (System.DateTime.Now.Minute % 2 == 0)
    {
      seed *= System.DateTime.Now.Minute;
    }
    else
    {
      seed += System.DateTime.Now.Minute;
    }
    if (System.DateTime.Now.Second % 2 == 0)
    {
      seed *= System.DateTime.Now.Second;
    }
    else
    {
      seed += System.DateTime.Now.Second;
    }
    if (System.DateTime.Now.Day % 2 == 0)
    {
      seed *= System.DateTime.Now.Day;
    }
    else
    {
      seed += System.DateTime.Now.Day;
    }
    seed += System.DateTime.Now.Millisecond;
    Random.InitState(seed);
  }
}
