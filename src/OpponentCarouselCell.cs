/*
 * Carousel cell for one election level. It shows the level number, a star image for four-stage
 * levels, and the opponent that GameManager returns for that level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpponentCarouselCell : MonoBehaviour
{
    public OpponentObject opponentObj;

    public Text stageLabel;
    public Image starImage;
    public Image ringImage;

    public ElectionLevel electionLevel;

    public List<Sprite> starSprites;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetElectionLevel(ElectionLevel level)
    {
        electionLevel = level;

        stageLabel.text = "" + level.level;

        // Star sprites are indexed by stage minus one, so stage 1 uses the first sprite. Any other
        // stage count hides the star.
        if (level.numStages == 4)
        {
            starImage.gameObject.SetActive(true);
            starImage.sprite = starSprites[level.stage - 1];
            starImage.SetNativeSize();
        }
        else
        {
            starImage.gameObject.SetActive(false);
        }

        opponentObj.SetOpponent(GameManager.instance.GetOpponent(level));
    }

}
