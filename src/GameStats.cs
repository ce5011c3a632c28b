/*
 * The attached Text shows elapsed game time and a frame rate averaged over about refreshTime
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameStats : MonoBehaviour
{
  private const string format = "Time : {0:0.00}\nFPS: {1:0.00}";

  private int frameCounter;
  private float lastFramerate, refreshTime = 0.5f, timeCounter;
  private Text textComponent;

  private void Start()
  {
    textComponent = GetComponent<Text>();
  }

  private void Update()
  {
    updateFramerate();
    textComponent.text = string.Format(format, Time.time, lastFramerate);
  }

  private void updateFramerate()
  {
    // For example, at 60 fps thirty frames reach 0.5 s. The next frame then computes 30 / 0.5 = 60
    // and resets the counters without counting itself.
    if (timeCounter < refreshTime)
    {
      timeCounter += Time.deltaTime;
      frameCounter++;
    }
    else
    {
      //This code will break if you set your refreshTime to 0, which makes no sense.
      lastFramerate = frameCounter / timeCounter;
      frameCounter = 0;
      timeCounter = 0.0f;
    }
  }
}
