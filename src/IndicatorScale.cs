  /*
   * Maps a discrete user scaling step to a uniform scale factor for the indicator, either applied
   * to an existing ScaleTransform for a live preview or returned as a new transform.
   */
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;
  using System.Windows.Media.Animation;

  namespace GameChat;
  static class IndicatorScale
  {
    const sbyte minDiscrete = -3;
    const sbyte maxDiscrete = 4;
    public static int clampScaling(int discrete)
    {
      if (discrete < minDiscrete) return minDiscrete;
      if (discrete > maxDiscrete) return maxDiscrete;
      return discrete;
    }

    /// <summary>
    /// Steps above zero add 0.25 each and steps below zero subtract 0.125 each, so 4 gives 2.0, 2
    /// gives 1.5 and -3 gives 0.625.
    /// </summary>
    public static double multiplier(int discrete)
    {
      discrete = clampScaling(discrete);
      return (discrete >= 0 ? 0.25 : 0.125) * discrete + 1;
    }

    public static void preview(ScaleTransform tform, int discrete)
    {
      var t = multiplier(discrete);
      tform.ScaleX = t;
      tform.ScaleY = t;
    }

    public static ScaleTransform transform(int discrete)
    {
      var t = multiplier(discrete);
      return new ScaleTransform() { ScaleX = t, ScaleY = t };
    }
  }
