/*
 * Runs a small animated scene of characters that is colored and moving when owned, and grayed and
 * paused when not. SetPopulation adds or removes characters to match its count, placing each new
 * one on a random layer. Every added character is kept in the characters list so that Pause,
 * Unpause and the grayscale calls reach it. SetOwned acts only when the owned flag flips, and
 * Start grays and pauses the scene if it is still unowned when it first runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; 

public class InvestmentScene : MonoBehaviour {
	public List<RectTransform> characterLayers;
	public SceneCharacter characterPrefab;
	public RectTransform rectTransform;
	public List<Vector3> preferredPositions;
	private bool paused;
	private int population;
	private bool owned; 
	
	public List<SceneCharacter> characters = new List<SceneCharacter>();

	public bool IsOwned() {
		return owned; 
	}
	
	// Use this for initialization
	void Start () {
		if (!owned) {
			SetGrayscale();
			Pause();
		}
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Pause() {
		paused = true;
		for (int i = 0; i < characters.Count; i++) {
			characters[i].Pause();
		}
	}

	public void Unpause() {
		paused = false; 
		for (int i = 0; i < characters.Count; i++) {
			characters[i].Unpause();
		}
	}

	public bool IsPaused() {
		return paused; 
	}

	void OnDestroy() {
	}

	public void SetOwned(bool value) {
		bool oldValue = owned;
		owned = value;

		// Setting the same value twice does nothing; only a change from false to true or from true
		// to false restyles the scene.
		if ((!oldValue) && owned) {
			RemoveGrayscale(); 
			Unpause();
		}
		if (oldValue && (!owned)) {
			SetGrayscale(); 
			Pause();
		}
	}

	public void SetGrayscale() {
		SetMaterial(InvestmentCell.grayscaleMaterial);
		for (int i = 0; i < characters.Count; i++) {
			characters[i].SetGrayscale();
		}
	}
	
	public void RemoveGrayscale() {
		SetMaterial(null);
		for (int i = 0; i < characters.Count; i++) {
			characters[i].RemoveGrayscale();
		}
	}

	public void SetMaterial(Material material) {
		// Only active images under the scene get the material; passing null clears the override.
		Image[] images = GetComponentsInChildren<Image>(false);
		foreach (Image image in images) {
			image.material = material; 
		}
	}

	public void AddPerson() {
		Vector3 position = characterPrefab.RectTransform.anchoredPosition;
		RectTransform preferredLayer = characterLayers.GetRandom(); 

		Vector3 relativePosition;
		// Preferred positions are used first, through Pop(0). After that, x is random within 40%
		// of the scene width either side of the center, so a 500-wide scene gives -200 to 200, and
		// y is the prefab's.
		if (preferredPositions.Count > 0) {
			 relativePosition = preferredPositions.Pop(0); 
		} else {
			 relativePosition = new Vector3(Random.Range(-0.4f * rectTransform.rect.width, 0.4f * rectTransform.rect.width), position.y, 0); 
		}

		AddPerson(relativePosition, preferredLayer);
	}

	public void AddPerson(Vector3 position, RectTransform parent) {
		SceneCharacter person = CreatePerson(position, parent); 
		characters.Add(person);
		// People added to an unowned scene start paused like the rest.
		if (!owned) {
			person.Pause();
		}
	}

	public SceneCharacter CreatePerson(Vector3 position, RectTransform parent) {
		// SetParent keeps the world transform by default, which would change the local scale, so
		// the prefab's scale is saved and restored.
		Vector3 scale = characterPrefab.RectTransform.localScale; 
		SceneCharacter person = Instantiate(characterPrefab);
		person.gameObject.SetActive(true);
		person.RectTransform.SetParent(parent);
		person.RectTransform.localScale = scale;
		person.RectTransform.anchoredPosition = position;
		// anchoredPosition is two-dimensional, so the z of the position is set separately.
		person.RectTransform.localPosition = new Vector3(person.RectTransform.localPosition.x, person.RectTransform.localPosition.y, position.z);
		return person; 
	}

	public void RemovePerson() {
		// Removes the most recently added character; detaching it first takes it out of its layer
		// at once, since Destroy waits until the end of the frame.
		SceneCharacter person = characters.Pop(characters.Count - 1); 
		person.RectTransform.SetParent(null); 
		Destroy(person.gameObject);
	}

	public void SetPopulation(int population) {
		int oldPopulation = this.population;
		this.population = population;
		int change = population - oldPopulation;

		// Example: going from 3 to 1 gives a change of -2 and removes the two newest characters.
		if (change > 0) {
			for (; change > 0; change--) {
				AddPerson(); 
			}
		} else if (change < 0) {
			for (; change < 0; change++) {
				RemovePerson();
			}
		} 
 	}

	public int Population() {
		return population;
	}
}
