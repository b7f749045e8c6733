/*
 * Shows one news entry: SetData puts the icon into the required Image and the text into newsText,
 * and stores rawHTML.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class NewsItem : MonoBehaviour {

    public Text newsText;

    string rawHTML;

    public void SetData(Sprite icon, string newsText, string rawHTML)
    {
        this.rawHTML = rawHTML;
        gameObject.GetComponent<Image>().sprite = icon;
        this.newsText.text = newsText;
    }
}
