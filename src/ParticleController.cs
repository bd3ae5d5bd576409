/*
 * Runs one round of a tap-the-star game in a Unity scene, in one of three modes chosen by
 * ApplicationModel.currentLevel: 1 (endless), 2 (classic) and 3 (rush). Awake seeds saved flags
 * and high score keys, and Start resets state and schedules the first star. Update then reads
 * taps, raycasts them, and routes hits on plain stars, bonus shooting stars or meteors to scoring
 * and effect methods. A tap that hits nothing, or a timed star left untapped in modes 2 and 3,
 * goes through KillParticles, which ends the round, saves the best score and shows the finish
 * objects once the explosion has played. Fields such as star, tempPosition, score, hasPlayerDied
 * and starsPerSecond carry state between Update, Invoke callbacks and the end-of-round methods.
 */
using System.Collections.Generic;
using System;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using Random = UnityEngine.Random;

public class ParticleController : MonoBehaviour
{
    public GameObject bgImage;
    public GameObject instructionText;
    public GameObject newBestScoreImage;
    /// <summary>
    /// World position where the end-of-round explosion spawns: the last spawned star, or the point
    /// of a tap that hit nothing.
    /// </summary>
    private Vector3 tempPosition;
    /// <summary>
    /// Kept as a double so mode 3 can store starsPerSecond rounded to two decimals; modes 1 and 2
    /// only add or subtract whole numbers and cast to int when saving.
    /// </summary>
    private double score;
    /// <summary>
    /// Most recently spawned star instance; each spawn overwrites it and KillParticles destroys it.
    /// </summary>
    private ParticleSystem star;
    public ParticleSystem starps;
    public ParticleSystem backgroundps;
    public ParticleSystem burstps;
    public ParticleSystem explosionps;
    public ParticleSystem playerExplosionps;
    public ParticleSystem shootingStarExplosionps;
    public ParticleSystem meteorExplosionps;
    public Text scoreText;
    public Text finalScoreText;
    public Text bestScoreText;

    /// <summary>
    /// Star radius in screen pixels, measured once by CalculateStarWidth and subtracted from the
    /// spawn radius in RandomInsideCircle.
    /// </summary>
    private float maxWidth;
    
    /// <summary>
    /// Time.timeSinceLevelLoad at the first star hit; starsPerSecond grows from this moment.
    /// </summary>
    private float timeOfFirstClick;
    private float timerMinValue;
    private float timerMaxValue;
    private float bgParticlePlaybackSpeed;
    private int levelNr;
	private bool isVibeOn;
    private bool hasClickedFirstTime;
    private bool didKill;
	private bool hasPlayerDied;
    
    GameObject[] finishObjects;

    //Bonus spawner
    public GameObject[] _prefabs;
    public Text bonusText;
    public Text negativeText;
    /// <summary>
    /// Seconds left until the next bonus spawn; starsPerSecond is the difficulty rate and
    /// timeInterval its reciprocal, the gap between timed star spawns.
    /// </summary>
    float timer;
    float starsPerSecond;
    float timeInterval;
    //Bonus spawner

    private void Awake()
    {
        // The instruction text is shown for 2 seconds only while the flag is unset; saving it
        // makes later launches destroy the text at once.
        if (SaveGame.Load<bool>("hasShowInstruction"))
        {
            Destroy(instructionText);
        }
        else
        {
            SaveGame.Save("hasShowInstruction",true);
            Destroy(instructionText,2f);
        }
        
        // Seeds the high score keys so SetScores can load them; rush is stored as a double (0d),
        // the others as int, matching the types SetScores loads.
        if (!SaveGame.Exists("classichighscore"))
        {
            SaveGame.Save("classichighscore", 0);
        }
        
        if (!SaveGame.Exists("rushhighscore"))
        {
            SaveGame.Save("rushhighscore", 0d);
        }
        
        if (!SaveGame.Exists("endlesshighscore"))
        {
            SaveGame.Save("endlesshighscore", 0);
        }
    }

    void Start ()
    {    
        AnalyticsEvent.GameStart();
        
        Random.InitState(DateTime.Now.Millisecond);
        
        SetDefaultValues();
        // The first star appears at 1.6 seconds, while Update ignores input until 2 seconds into
        // the level.
        Invoke("SpawnInitialStar", 1.6f);

        // Collected before hideFinished runs, because FindGameObjectsWithTag only returns active
        // objects and could not find them once hidden.
        finishObjects = GameObject.FindGameObjectsWithTag("ShowOnFinish");
        hideFinished();

        //Star spawner
        timer = Random.Range(timerMinValue, timerMaxValue);
    }

    private void SetDefaultValues()
    {
        score = 0d;
        levelNr = ApplicationModel.currentLevel;
        hasClickedFirstTime = false;
        didKill = false;
		hasPlayerDied = false;
        
        //Bonus spawn
        starsPerSecond = 1;
        timeInterval = 1f;
        timerMinValue = 3f;
        timerMaxValue = 7f;
        //Bonus spawn

        timeOfFirstClick = 0f;

        isVibeOn = SaveGame.Load<bool>("vibe");
        
        var temp = scoreText.transform.position;
        // Places the score text 40 pixels below the top of the safe area, converting that screen
        // height to a world y.
        temp.y = (Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.safeArea.height - 40 + Screen.safeArea.y,0)).y);
        scoreText.transform.position = temp;
    }

    void SpawnInitialStar()
    {
		// Screen centre at depth 9 from the camera, the same depth used for every tap and spawn
		// conversion.
		Vector3 finalPosition = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2, Screen.height/2, 9));
        star = Instantiate(starps,finalPosition,Quaternion.identity);
        
        tempPosition = finalPosition;
        
        CalculateStarWidth();
    }

    void CalculateStarWidth()
    {
        // maxWidth is the screen x distance from the collider centre to its bounds.max; for
        // example, a centre at x 540 and a max at 600 give 60.
        Vector3 centerStar = star.GetComponent<SphereCollider>().bounds.center;
        Vector3 min = Camera.main.WorldToScreenPoint(centerStar);
        
        Vector3 maxStar = star.GetComponent<SphereCollider>().bounds.max;
        Vector3 max = Camera.main.WorldToScreenPoint(maxStar);
        maxWidth = max.x - min.x;
    }

    private void OnGUI()
    {
		// Modes 1 and 2 show the running score; mode 3 shows the current rate rounded to two
		// decimals, for example 2.43/s.
		if (levelNr == 1 || levelNr == 2) 
		{
			scoreText.text = "Score: " + score;
		} 
		else 
		{
            scoreText.text = "Score: " + Math.Round(starsPerSecond, 2) + "/s";
		}
    }
	
    // Update is called once per frame
    void Update()
    {
        // Input and difficulty are frozen after death and during the first 2 seconds of the level.
        if (hasPlayerDied || Time.timeSinceLevelLoad < 2f)
            return;
    
        //Change star speed
        if (hasClickedFirstTime)
        {
            if (levelNr == 3) {
                // The rush rate grows by 1 every 7 seconds: 14 seconds after the first hit it is 3
                // stars/s with a 1/3 s interval. Classic grows by 1 every 28 seconds, so 28
                // seconds gives 2/s and 0.5 s.
                starsPerSecond = 1 + ((Time.timeSinceLevelLoad - timeOfFirstClick) / 7);
                timeInterval = 1f / starsPerSecond;
            }
            else if (levelNr == 2) {
                starsPerSecond = 1f + ((Time.timeSinceLevelLoad - timeOfFirstClick) / 28);
                timeInterval = 1f / starsPerSecond;
            }
			
            // Bonus stars and meteors appear only in modes 1 and 2, and only after the first hit.
            if(levelNr != 3)
                SpawnBonusStars();
        }
        //Change star speed
        
        
        
        if ((Input.touchCount > 0 && Input.GetTouch (0).phase == TouchPhase.Began
            || (Input.GetMouseButtonDown(0))))
        {
            // Taps count only inside a circle of radius half the screen width around the centre;
            // taps outside it are ignored entirely.
            float maxRadius = Screen.width / 2;
            Vector3 centerPos = new Vector3(Screen.width / 2, Screen.height / 2, 9);
            float distance = Vector3.Distance(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 9), centerPos);

            if (distance < maxRadius)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                if (Physics.Raycast(ray, out hit))
                {//Do something with the object that was hit by the raycast.
                    if (hit.collider.tag == "ShootingStar")
                    {

                        Text textComponent = Instantiate(bonusText, hit.collider.transform.position, bonusText.transform.rotation);
                        textComponent.transform.SetParent(GameObject.Find("Canvas").transform, false);
                        textComponent.transform.position = hit.collider.transform.position;
                        // A bonus is worth (int)(starsPerSecond * 3): 3 at rate 1, 4 at rate 1.5.
                        // Mode 1 never changes the rate, so it is always 3 there.
                        score = score + (int)(starsPerSecond * 3);
                        textComponent.text = "+" + (int)(starsPerSecond * 3);
                        ShowShootingStarBurst(hit.collider);
                    }
                    else if (hit.collider.tag == "Meteor")
                    {
                        Text textComponent = Instantiate(negativeText, hit.collider.transform.position, bonusText.transform.rotation);
                        textComponent.transform.SetParent(GameObject.Find("Canvas").transform, false);
                        textComponent.transform.position = hit.collider.transform.position;
                        // A meteor subtracts the same amount, so modes 1 and 2 can drop to a
                        // negative score.
                        score = score - (int)(starsPerSecond * 3);
                        textComponent.text = "-" + (int)(starsPerSecond * 3);
                        ShowMeteorBurst(hit.collider);
                    }

                    else if (hit.collider.tag == "Spawned")
                    {
                        ShowStarBurst(hit.collider);
                        // Mode 3 skips this because SetScores replaces its score with the rate.
                        if (levelNr != 3)
                            score++;

                        if (levelNr == 1)
                        {
                            // Mode 1 has no timer: each hit spawns the next star 0.1 s later.
                            Invoke("SpawnParticles", 0.1f);
                            if (!hasClickedFirstTime)
                            {
                                hasClickedFirstTime = true;
                                timeOfFirstClick = Time.timeSinceLevelLoad;
                            }
                        }
                        else if (levelNr == 2 || levelNr == 3)
                        {
                            // didKill tells CheckIfParticlesMissed that the current star was hit;
                            // only the first hit starts the timed chain, 0.5 s later while the
                            // interval is still 1 s.
                            didKill = true;
                            if (!hasClickedFirstTime)
                            {
                                timeOfFirstClick = Time.timeSinceLevelLoad;

                                Invoke("SpawnParticles", timeInterval - 0.5f);
                                hasClickedFirstTime = true;
                            }
                        }
                    }
                }
                else
                {
                    // A tap inside the circle that hits no collider counts as a miss; the
                    // explosion is placed at the tap point.
                    tempPosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 9));
                    KillParticles("player");
                }
            }
        }
    }

    /// <summary>
    /// Counts down each frame; at zero it spawns a random prefab on a radius-5 circle around this
    /// object, aims it at the centre with a random tilt, pushes it, and rolls a new delay.
    /// </summary>
    void SpawnBonusStars()
    {
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {

            Vector3 myDir = transform.position;

            Vector3 pos = RandomCircle(myDir, 5);

            // Rotates the forward axis to point from the spawn point toward the centre; the tilt
            // about z comes next.
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, myDir - pos);

            GameObject clone = Instantiate(GetPrefab());
            clone.transform.Rotate(rotation.eulerAngles);


            clone.transform.position = pos;
            Quaternion rot = Quaternion.Euler(0, 0, UnityEngine.Random.Range(30, -30));
            Vector3 dir = rot * clone.transform.forward;

            // Force grows with the rate and is capped: rate 1 gives 230, rate 1.5 gives 315, and
            // rate 2 or more gives 400.
            float force = 230 + ((starsPerSecond - 1) * 170);

            if (force >= 400)
                force = 400;

            clone.GetComponent<Rigidbody>().AddForce(dir * force);

            // The delay range shrinks by rate minus 1: at rate 2 it is 2 to 6 seconds. The floors
            // keep min at least 0 and max at least 1.
            float min = timerMinValue - (starsPerSecond - 1);
            float max = timerMaxValue - (starsPerSecond - 1);
            
            if(min <= 0)
                min = 0;
            if(max <= 1)
                max = 1;
            timer = Random.Range(min, max);
        }
    }

    //spawn
    void SpawnParticles()
    {
        // Places a star at a random point in the tap circle. In modes 2 and 3 it resets didKill,
        // reschedules itself every timeInterval, and schedules the miss check 0.01 s before the
        // next spawn.
        float maxRadius = Screen.width / 2;
        Vector3 centerPos =  new Vector3(Screen.width/2, Screen.height/2, 9);
        Vector3 finalPosition = Camera.main.ScreenToWorldPoint( RandomInsideCircle(centerPos, maxRadius));

        star = Instantiate(starps, finalPosition, Quaternion.identity);
        tempPosition = finalPosition;

        if (levelNr == 3 || levelNr == 2)
        {
            didKill = false;

            Invoke("SpawnParticles", timeInterval);
            float calcTime = timeInterval - 0.01f;
            Invoke("CheckIfParticlesMissed", calcTime);
        }
    }
    
    //get circle
    Vector3 RandomCircle ( Vector3 center , float radius )
     {
         // A point exactly on the circle's edge, with the angle measured from the +y axis.
         float ang = UnityEngine.Random.value * 360;
         Vector3 pos;
         pos.x = center.x + radius * Mathf.Sin(ang * Mathf.Deg2Rad);
         pos.y = center.y + radius * Mathf.Cos(ang * Mathf.Deg2Rad);
         pos.z = center.z;
         return pos;
     }
    
    //get position inside circle
    Vector3 RandomInsideCircle ( Vector3 center , float radius )
    {
        float ang = UnityEngine.Random.value * 360;
        Vector3 pos;
        // Subtracting maxWidth keeps the star's centre at least one star radius inside the tap
        // circle; each axis draws its own random distance.
        pos.x = center.x + UnityEngine.Random.Range(0f, radius - maxWidth) * Mathf.Sin(ang * Mathf.Deg2Rad);
        pos.y = center.y + UnityEngine.Random.Range(0f, radius- maxWidth) * Mathf.Cos(ang * Mathf.Deg2Rad);
        pos.z = center.z;
        return pos;
    }

    GameObject GetPrefab()
    {
        var index = UnityEngine.Random.Range(0, _prefabs.Length); // upper bound is EXCLUSIVE
        return (_prefabs[index]);

    }

    private void ShrinkParticles()
    {
    }

    /// <summary>
    /// Runs just before the next spawn; if the star spawned last was not hit in the meantime, the
    /// round ends as a missed star.
    /// </summary>
    void CheckIfParticlesMissed()
    {
        if (!didKill)
        {
            KillParticles("star");
        }
    }

    /// <summary>
    /// Cancels pending spawns and removes the current star; only the first call while alive plays
    /// an explosion and saves scores. "star" means a missed star, and any other value means a
    /// missed tap.
    /// </summary>
    void KillParticles(string type)
    {
        CancelInvoke("SpawnParticles");
        if (star != null)
        {
            Destroy(star.GetComponent<Collider>().gameObject);
        }

		if (!hasPlayerDied) 
		{
	        if (type == "star")
	        {
	            ShowExplosionParticles();
	        }
	        else
	        {
	            ShowPlayerExplosionParticles();
	        }
	        SetScores();
		}
    }

    void ShowStarBurst(Collider colliderPos)
    {
        GameObject.Find("SoundObject").GetComponent<SoundManager>().PlayStarBurstSound();
        // Destroy takes effect at the end of the frame, so the collider's position is still
        // readable for the burst below.
        Destroy(colliderPos.gameObject);
        if (isVibeOn)
        {
            Vibration.Vibrate(100);
        }
        Instantiate(burstps, colliderPos.transform.position, Quaternion.identity);
    }

    void ShowExplosionParticles()
    {
        GameObject.Find("SoundObject").GetComponent<SoundManager>().PlayExplosionSound();
        var emission = explosionps.emission;
        emission.enabled = true;
        Instantiate(explosionps, tempPosition, Quaternion.identity);
        // The finish screen waits for the explosion prefab's constant start lifetime, so the
        // effect plays out first.
        float gameOverTime = explosionps.main.startLifetime.constant;
        if (isVibeOn)
        {
            Vibration.Vibrate(800);

        }
        Invoke("showFinished", gameOverTime);
    }

    void ShowPlayerExplosionParticles()
    {
        GameObject.Find("SoundObject").GetComponent<SoundManager>().PlayPlayerExplosionSound();
        var emission = playerExplosionps.emission;
        emission.enabled = true;
        Instantiate(playerExplosionps, tempPosition, Quaternion.identity);
        float gameOverTime = playerExplosionps.main.startLifetime.constant;
        if (isVibeOn)
        {
            Vibration.Vibrate(1000);

        }
        Invoke("showFinished", gameOverTime);
    }
    
    public void ShowShootingStarBurst(Collider colliderPos)
    {
        GameObject.Find("SoundObject").GetComponent<SoundManager>().PlayShootingStarBurstSound();
        Destroy(colliderPos.gameObject);
        if (isVibeOn)
        {
            Vibration.Vibrate(50);
        }
        Instantiate(shootingStarExplosionps, colliderPos.transform.position, Quaternion.identity);
    }
    
    public void ShowMeteorBurst(Collider colliderPos)
    {
        GameObject.Find("SoundObject").GetComponent<SoundManager>().PlayShootingStarBurstSound();
        Destroy(colliderPos.gameObject);
        if (isVibeOn)
        {
            Vibration.Vibrate(50);
        }
        Instantiate(meteorExplosionps, colliderPos.transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Ends the round: sets hasPlayerDied, compares score with the saved best using the same type
    /// Awake stored, and on a new best saves it, shows the badge and submits it to the leaderboard.
    /// </summary>
    void SetScores()
    {
        if (levelNr == 3)
        {
            // For example, a rate of 3.5714 becomes a score of 3.57.
            score = Math.Round(starsPerSecond, 2);
        }

        hasPlayerDied = true;
        starps.Stop();

        string levelToPass = String.Empty;

        if (levelNr == 1)
        {
            levelToPass = "endlesshighscore";
        }
        else if (levelNr == 2)
        {
            levelToPass = "classichighscore";
        }
        else if (levelNr == 3)
        {
            levelToPass = "rushhighscore";
        }

        if (levelNr == 3)
        {
            if (score > SaveGame.Load<double>(levelToPass))
            {
                newBestScoreImage.SetActive(true);
                SaveGame.Save(levelToPass, score);
                SubmitToLeaderboard(levelToPass);
            }
            else
            {
                newBestScoreImage.SetActive(false);
            }

            finalScoreText.text = score + "/s";
            bestScoreText.text = "Best score" + " " + SaveGame.Load<double>(levelToPass) + "/s";
        }
        else
        {
            if (score > SaveGame.Load<int>(levelToPass))
            {
                newBestScoreImage.SetActive(true);
                // Modes 1 and 2 only change score by whole numbers, so the int cast loses nothing.
                SaveGame.Save(levelToPass, (int)score);
                SubmitToLeaderboard(levelToPass);
            }
            else
            {
                newBestScoreImage.SetActive(false);
            }

            finalScoreText.text = string.Empty + score;
            bestScoreText.text = "Best score" + " " + SaveGame.Load<int>(levelToPass);
        }
    }

    void SubmitToLeaderboard(string level)
    {
        var instance = GlobalFunctions.Instance;
        if (levelNr == 3)
        {
            // The saved rush best is cast to long, dropping its decimals: 3.57 is submitted as 3.
            instance.SubmitScoreToLeaderboard((long)SaveGame.Load<double>(level), "LEADERBOARD_ID_RUSH");
        }
        else if (levelNr == 2)
        {
            instance.SubmitScoreToLeaderboard(SaveGame.Load<int>(level), "LEADERBOARD_ID_CLASSIC");
        }
        else
        {
            instance.SubmitScoreToLeaderboard(SaveGame.Load<int>(level), "LEADERBOARD_ID_ENDLESS");

        }

    }

    /// <summary>
    /// Called by Invoke after the explosion; shows the finish objects, then GameOver logs the
    /// result and shows an interstitial.
    /// </summary>
    public void showFinished() 
    {
        foreach (GameObject g in finishObjects) 
        {
            g.SetActive(true);
        }

        GameOver();
    }

    //hide objects shown on finish
    public void hideFinished() 
    {
        foreach (GameObject g in finishObjects) 
        {
            g.SetActive(false);
        }

    }
    
    private void GameOver()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        
        parameters.Add("score",score);
        
        // Levels other than 1 and 3 are reported as Classic.
        if(ApplicationModel.currentLevel == 1)
        {
            AnalyticsEvent.GameOver("Endless",parameters);
        }
        else if (ApplicationModel.currentLevel == 3)
        {
            AnalyticsEvent.GameOver("Rush",parameters);
        }
        else
        {
            AnalyticsEvent.GameOver("Classic",parameters);
        }

        GlobalFunctions.Instance.ShowInterstitial();
    }

    public void loadGame()
    {
        GlobalFunctions.Instance.loadGame();
    }

    public void loadMenu()
    {
        GlobalFunctions.Instance.loadMenu();
    }
}
