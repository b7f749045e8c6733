/*
 * Shows and hides a loading overlay made of a background, a text label and a spinning image,
 * reached through a static Instance. Awake stores the instance and hides the panel. Show and Hide
 * switch the background, image, text and CanvasGroup alpha together, and Update turns the image
 * only while the panel is shown.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class AsyncOperationPanel : MonoBehaviour 
{
    private static AsyncOperationPanel instance;

    public static AsyncOperationPanel Instance { get { return instance; } }

    public GameObject background;
    public Image rotationImage;

    public Text loadingText;

    private bool isActive;

    private CanvasGroup groupComponent;

    private void Awake()
    {
        // Whichever panel wakes last becomes Instance, so only one should exist per scene.
        instance = this;
        groupComponent = gameObject.GetComponent<CanvasGroup>();
        Hide();
    }

    private void Update()
    {
        if (!isActive)
            return;

        // Adds -100 degrees per second around Z, scaled by frame time so the speed does not depend
        // on frame rate.
        rotationImage.transform.rotation = Quaternion.Euler(rotationImage.transform.rotation.eulerAngles + new Vector3(0, 0, Time.deltaTime * -100));
    }

    public void Show(string text)
    {
        isActive = true;
        background.SetActive(true);
        rotationImage.gameObject.SetActive(true);
        loadingText.text = text;
        groupComponent.alpha = 1;
    }

    public void Hide()
    {
        isActive = false;
        background.SetActive(false);
        rotationImage.gameObject.SetActive(false);
        loadingText.text = string.Empty;
        groupComponent.alpha = 0;
    }
}
