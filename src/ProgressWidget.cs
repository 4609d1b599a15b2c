/*
 * Shows the current election position and term, and a three-slot carousel of opponent cells for
 * the previous, current and next election levels. Awake builds the three cells with fixed
 * positions and scales. UpdateCarousel either refills them directly or, when animated, adds a
 * fourth cell and slides all of them one slot to the left. animLock makes queued slides run one
 * after another, and each slide ends by destroying the leftmost cell.
 */
using UnityEngine;
using UnityEngine.UI;
using BreakInfinity;
using System.Collections.Generic;
using System.Collections;

public class ProgressWidget : MonoBehaviour {

    public Text positionLabel;
    public Text headerLabel;

    public List<Image> stars;
    public Sprite starSprite;
    public Text termLabel;

    public RectTransform carouselRect;

    public OpponentCarouselCell cellPrefab;

    List<OpponentCarouselCell> opponentCells = new List<OpponentCarouselCell>();
    List<Vector3> cellPositions;
    List<Vector3> cellScales;

    void Awake() {
        // Cells are created only when a carousel is assigned; without one, opponentCells stays
        // empty and UpdateCarousel returns early.
        if (carouselRect != null) {
            Rect r = (cellPrefab.transform as RectTransform).rect;
            // Negative spacing draws the side cells 3 units closer: with a 100-wide prefab the
            // slots sit at x -97, 0 and 97.
            int spacing = -3;
            cellPositions = new List<Vector3> {
                new Vector3(-r.width - spacing,0f),
                new Vector3(0,0f),
                new Vector3(r.width + spacing,0f)
            };

            // Side slots are drawn at three-quarter size so the centre cell stands out.
            float outerScale = .75f;

            cellScales = new List<Vector3> {
                new Vector3(outerScale,outerScale,outerScale),
                new Vector3(1,1,1),
                new Vector3(outerScale,outerScale,outerScale)
            };

            for (int i = 0; i < 3; i++) {
                OpponentCarouselCell cell = Instantiate(cellPrefab);
                cell.transform.SetParent(carouselRect,false);
                cell.transform.localScale = cellScales[i];
                (cell.transform as RectTransform).anchoredPosition = cellPositions[i];
                opponentCells.Add(cell);
            }
        }
    }

    // Use this for initialization
    void Start () {
        
    }
	
	// Update is called once per frame
	void Update () {
        
	}

    public void SetElectionLevel(ElectionLevel electionLevel, bool animated = false) {
        Debug.Log("Settin election");
        positionLabel.text = electionLevel.name;
        if (termLabel != null && termLabel.isActiveAndEnabled)
        {
            // Series of more than ten stages show only the current stage; shorter ones show the
            // "Term 3 / 10" form.
            if (electionLevel.numStages > 10)
            {
                termLabel.text = string.Format("Term {0}", electionLevel.stage);
            }
            else
            {
                termLabel.text = string.Format("Term {0} / {1}", electionLevel.stage, electionLevel.numStages);
            }
        }
        UpdateCarousel(electionLevel, animated);
    }

    public void UpdateCarousel(ElectionLevel electionLevel, bool animated = false) {
        if (carouselRect == null || opponentCells.Count == 0) {
            return;
        }
        if (animated) {
            // Called with the level just reached: the old next cell slides into the centre, so the
            // arriving cell shows level + 1.
            OpponentCarouselCell newCell = Instantiate(cellPrefab);
            newCell.SetElectionLevel(Singleton<GameManager>.instance.GetElectionLevel(electionLevel.level + 1));
            opponentCells.Add(newCell);
            StartCoroutine(SlideInNewOpponent(newCell));
        } else {
            // Level 1 has no predecessor, so the left slot is hidden.
            if (electionLevel.level > 1) {
                opponentCells[0].SetElectionLevel(Singleton<GameManager>.instance.GetElectionLevel(electionLevel.level - 1));
                opponentCells[0].gameObject.SetActive(true);
            } else {
                opponentCells[0].gameObject.SetActive(false);
            }
            opponentCells[1].SetElectionLevel(electionLevel);
            opponentCells[2].SetElectionLevel(Singleton<GameManager>.instance.GetElectionLevel(electionLevel.level + 1));
        }
    }

    bool animLock = false;
    public IEnumerator SlideInNewOpponent(OpponentCarouselCell newCell) {
    
        // Waits for any running slide. A queued cell was already appended, so once the earlier
        // slide removes its first cell, opponentCells[0..2] are again the visible three.
        while (animLock) {
            yield return null;
        }
    
        animLock = true;
        yield return new WaitForSeconds(0.2f);
    
        float elapsed = 0f;
        float duration = 0.25f;
    
        // The new cell joins the carousel only now, when its turn comes.
        newCell.transform.SetParent(carouselRect, false);
    
        List<RectTransform> transforms = new List<RectTransform> {
            opponentCells[0].transform as RectTransform,
            opponentCells[1].transform as RectTransform,
            opponentCells[2].transform as RectTransform,
            newCell.transform as RectTransform
        };
    
        // The arriving cell starts half the carousel width to the right at 5% scale, and the
        // leaving one ends half the width to the left at 5% scale. Every other cell takes the slot
        // to its left.
        List<Vector3> startingPositions = new List<Vector3> {
            cellPositions[0],
            cellPositions[1],
            cellPositions[2],
            new Vector2(0.5f * carouselRect.rect.width, 0f)
        };
    
        List<Vector3> endingPositions = new List<Vector3> {
            new Vector2(-0.5f * carouselRect.rect.width, 0f),
            cellPositions[0],
            cellPositions[1],
            cellPositions[2]
        };
    
        List<Vector3> startingScales = new List<Vector3> {
            cellScales[0],
            cellScales[1],
            cellScales[2],
            new Vector3(0.05f, 0.05f, 0.05f)
        };
    
        List<Vector3> endingScales = new List<Vector3> {
            new Vector3(0.05f, 0.05f, 0.05f),
            cellScales[0],
            cellScales[1],
            cellScales[2]
        };
    
        float t = 0;
        while (elapsed < duration) {
            t = elapsed / duration;
            // Smoothstep easing, 3t² - 2t³. The loop stops before t reaches 1, so the assignments
            // after it snap every cell to its exact slot.
            t = t * t * (3 - 2 * t);
            transforms[0].anchoredPosition = Vector3.Lerp(startingPositions[0], endingPositions[0], t);
            transforms[1].anchoredPosition = Vector3.Lerp(startingPositions[1], endingPositions[1], t);
            transforms[2].anchoredPosition = Vector3.Lerp(startingPositions[2], endingPositions[2], t);
            transforms[3].anchoredPosition = Vector3.Lerp(startingPositions[3], endingPositions[3], t);
            transforms[0].localScale = Vector3.Lerp(startingScales[0], endingScales[0], t);
            transforms[1].localScale = Vector3.Lerp(startingScales[1], endingScales[1], t);
            transforms[2].localScale = Vector3.Lerp(startingScales[2], endingScales[2], t);
            transforms[3].localScale = Vector3.Lerp(startingScales[3], endingScales[3], t);
            elapsed += Time.deltaTime;
            yield return null;
        }
    
        transforms[0].anchoredPosition = endingPositions[0];
        transforms[1].anchoredPosition = endingPositions[1];
        transforms[2].anchoredPosition = endingPositions[2];
        transforms[3].anchoredPosition = endingPositions[3];
        transforms[0].localScale = endingScales[0];
        transforms[1].localScale = endingScales[1];
        transforms[2].localScale = endingScales[2];
        transforms[3].localScale = endingScales[3];
    
        // The cell returned by Pop(0), the one that slid out on the left, is destroyed before the
        // lock is released.
        OpponentCarouselCell firstCell = opponentCells.Pop(0);
        Destroy(firstCell.gameObject);
        animLock = false;
    }
}
