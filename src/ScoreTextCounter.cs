using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// Score display of the training room. The room hides it at start; setting a score shows it.
/// </summary>
public class ScoreTextCounter : MonoBehaviour
{
    [SerializeField] private TMP_Text scoreText;

    public void SetScore(int score, bool animate)
    {
        gameObject.SetActive(true);
        scoreText.text = score.ToString();
        if (animate)
        {
            scoreText.transform.DOKill(true);
            scoreText.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f);
        }
    }
}
