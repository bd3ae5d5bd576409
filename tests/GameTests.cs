using System.Linq;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class GameTests : SceneTest
{
    /// <summary>
    /// Approval covers only the next purchase of the endless product, so the press buys it instead
    /// of being declined. The menu stays open after a purchase, as the menu tests show, so loadGame
    /// is what starts the round. Two seconds then pass, clearing the span at a round's start in
    /// which taps are ignored.
    /// </summary>
    void PlayEndless()
    {
        StandInStore.current.Approve(Purchaser.kProductIDEndlessMode);
        Play(Menu.endlessButton);
        Menu.loadGame();
        Scenes.Run(2f);
    }

    /// <summary>
    /// Steps whole frames until Count finds the line, stopping after 1000 frames without failing,
    /// so a line that never comes is caught by the caller's later asserts instead.
    /// </summary>
    void RunUntil(string line)
    {
        for (int frame = 0; frame < 1000 && Count(line) == 0; frame++)
        {
            Engine.Step(Scenes.Frame);
        }
    }

    /// <summary>Waits for the next bonus object of the tag, which must fly in to the circle, and taps it there, clear of the star.</summary>
    static bool TapBonus(string tag)
    {
        GameObject bonus = null;
        // First wait: up to 1000 frames for an object with the tag to appear.
        for (int frame = 0; frame < 1000 && bonus == null; frame++)
        {
            Engine.Step(Scenes.Frame);
            bonus = GameObject.FindGameObjectsWithTag(tag).FirstOrDefault();
        }
        // Second wait: until the bonus is within 2.7 units of the origin and, when a star is
        // present, at least 1.2 units from it, so the tap lands on the bonus alone. A bonus
        // destroyed meanwhile compares equal to null and ends the wait.
        for (int frame = 0; frame < 1000 && bonus != null && (Vector3.Distance(bonus.transform.position, new Vector3(0f, 0f, 0f)) > 2.7f
            || Scenes.Star() != null && Vector3.Distance(bonus.transform.position, Scenes.Star().transform.position) < 1.2f); frame++)
        {
            Engine.Step(Scenes.Frame);
        }
        // False only when no bonus appeared or it was gone before reaching the circle; a bonus
        // that never came close enough is still tapped once the 1000 frames run out.
        if (bonus == null)
        {
            return false;
        }
        Scenes.Tap(bonus.transform.position);
        return true;
    }

    [Fact]
    public void InstructionShowsForTwoSecondsOnTheFirstRoundOnly()
    {
        Play(Menu.classicButton);
        // At 1.9 s the instruction still exists; 0.2 s later, past the two-second mark, it has
        // been destroyed.
        Scenes.Run(1.9f);
        // Held in a local so that the same object can be checked after it is destroyed.
        GameObject instruction = Game.instructionText;
        Assert.True(instruction != null);
        Scenes.Run(0.2f);
        Assert.True(instruction == null);

        // loadGame starts a second round, where no instruction appears even one frame in.
        Game.loadGame();
        Engine.Step(Scenes.Frame);
        Assert.True(Game.instructionText == null);
    }

    [Fact]
    public void ClassicStartsAtTheCentreScoresTapsSpeedsUpAndEndsOnAMissedStar()
    {
        Play(Menu.classicButton);
        // No star at 1.5 s; by 1.65 s the first one stands at the centre, at z = -1.
        Scenes.Run(1.5f);
        Assert.Null(Scenes.Star());
        Scenes.Run(0.15f);
        Assert.Equal(new Vector3(0f, 0f, -1f), Scenes.Star().transform.position);

        ParticleController game = Scenes.PlayRound(20);
        Assert.Equal("Score: 20", game.scoreText.text);
        Assert.Equal("20", game.finalScoreText.text);
        // At one star a second the round would last 23.5 s.
        Assert.InRange(Time.timeSinceLevelLoad, 17f, 21f);
        // One Explosion plays, for the missed star that ends the round.
        Assert.Equal(1, Count("Plays Explosion"));
    }

    [Fact]
    public void TapsInTheFirstTwoSecondsOrOutsideTheCircleAreIgnored()
    {
        Play(Menu.classicButton);
        // At 1.7 s, still inside the first two seconds, a tap right on the star leaves it in
        // place.
        Scenes.Run(1.7f);
        Scenes.Tap(Scenes.Star().transform.position);
        Assert.NotNull(Scenes.Star());
        Scenes.Run(0.3f);
        // A press at screen pixel (540, 1800) scores nothing and ends nothing: three seconds on,
        // the star is there, the score is 0 and no end screen shows.
        Input.Press(new Vector3(540f, 1800f, 0f));
        Scenes.Run(3f);
        Assert.NotNull(Scenes.Star());
        Assert.Equal("Score: 0", Game.scoreText.text);
        Assert.False(Game.finalScoreText.gameObject.activeInHierarchy);
    }

    [Fact]
    public void RushScoresTheRateReachedAndKeepsItsBestAsADouble()
    {
        Play(Menu.rushButton);
        // Rush's final score is a rate with a "/s" suffix; fifteen taps reach a rate between 2 and
        // 3.
        ParticleController game = Scenes.PlayRound(15);
        string rate = game.finalScoreText.text;
        double reached = double.Parse(rate.Replace("/s", string.Empty));
        Assert.InRange(reached, 2, 3);
        Assert.Equal("Score: " + rate, game.scoreText.text);
        Assert.Equal("Best score " + rate, game.bestScoreText.text);
        // The best rate is saved under rushhighscore as a double equal to the parsed text.
        Assert.Equal(reached, SaveGame.Load<double>("rushhighscore"));
        // The leaderboard report takes a long, so the rate loses its fraction: 2.57, for example,
        // is reported as 2.
        Assert.Contains($"LEADERBOARD_ID_RUSH: score {(long)reached} reported", log.ToString());
    }

    [Fact]
    public void RushHasNoBonusStars()
    {
        Play(Menu.rushButton);
        Scenes.Run(2f);
        // Taps each star as it appears until twelve seconds into the level, checking on every
        // frame that no object has either bonus tag.
        while (Time.timeSinceLevelLoad < 12f)
        {
            if (Scenes.Star() != null)
            {
                Scenes.Tap(Scenes.Star().transform.position);
            }
            Engine.Step(Scenes.Frame);
            Assert.Empty(GameObject.FindGameObjectsWithTag("ShootingStar").Concat(GameObject.FindGameObjectsWithTag("Meteor")));
        }
    }

    [Fact]
    public void EndlessSpawnsAStarAfterEachHitHasNoTimerAndEndsOnATapOnEmptySpace()
    {
        PlayEndless();
        // A hit leaves no star in that same frame; a new one is there 0.1 s later.
        Scenes.Tap(Scenes.Star().transform.position);
        Assert.Null(Scenes.Star());
        Scenes.Run(0.1f);
        Scenes.Tap(Scenes.Star().transform.position);
        Scenes.Run(0.1f);
        Assert.NotNull(Scenes.Star());
        // Two seconds with no tap leave the star where it is: endless has no timer to end the
        // round.
        Scenes.Run(2f);
        Assert.NotNull(Scenes.Star());

        Vector3 star = Scenes.Star().transform.position;
        // Taps 1.2 units beside the star on the side toward x = 0. Empty space there ends the
        // round with a PulsarExplosion and a 1000 ms vibration.
        Scenes.Tap(star + new Vector3(star.x > 0f ? -1.2f : 1.2f, 0f, 0f));
        Assert.Equal(1, Count("Plays PulsarExplosion"));
        Assert.Equal(1, Count("Vibrates 1000 ms"));
        Scenes.Run(1.1f);
        // The score is 2, from the two hits, once the end screen shows 1.1 s after the losing tap.
        Assert.Equal("2", Game.finalScoreText.text);
        Assert.Contains("LEADERBOARD_ID_ENDLESS: score 2 reported", log.ToString());
    }

    [Fact]
    public void ShootingStarsAddAndMeteorsTakeThreeTimesTheRateWithRisingText()
    {
        PlayEndless();
        // Index 0 of the bonus prefabs is used as the shooting star and index 1 as the meteor;
        // narrowing _prefabs to one entry makes the next bonus the kind the test waits for.
        GameObject[] bonuses = Game._prefabs;
        Scenes.Tap(Scenes.Star().transform.position);
        Game._prefabs = new[] { bonuses[0] };
        Assert.True(TapBonus("ShootingStar"));
        // One hit plus the shooting star's 3 gives 4, shown with a "+3" text.
        Assert.Equal("Score: 4", Game.scoreText.text);
        Text plus = GameObject.Find("BonusText(Clone)").GetComponent<Text>();
        Assert.Equal("+3", plus.text);
        // The text climbs from one frame to the next and is destroyed 0.45 s later.
        float height = plus.transform.position.y;
        Engine.Step(Scenes.Frame);
        Assert.True(plus.transform.position.y > height);
        Scenes.Run(0.45f);
        Assert.True(plus == null);

        Game._prefabs = new[] { bonuses[1] };
        Assert.True(TapBonus("Meteor"));
        // The meteor takes 3 from 4, leaving 1, shown with a "-3" text.
        Assert.Equal("Score: 1", Game.scoreText.text);
        Assert.Equal("-3", GameObject.Find("NegativeText(Clone)").GetComponent<Text>().text);
    }

    [Fact]
    public void BonusObjectsThatMeetBothBurstAndADestroyerRemovesThem()
    {
        Play(Menu.classicButton);
        Engine.Step(Scenes.Frame);
        GameObject[] bonuses = Game._prefabs;
        // The shooting star at the origin and the meteor 0.2 units away overlap, so the next frame
        // makes them burst. The meteor at y = 12 is there for the destroyer the test's name speaks
        // of.
        GameObject shootingStar = Object.Instantiate(bonuses[0], new Vector3(0f, 0f, 0f), Quaternion.identity);
        GameObject meteor = Object.Instantiate(bonuses[1], new Vector3(0.2f, 0f, 0f), Quaternion.identity);
        GameObject flownOut = Object.Instantiate(bonuses[1], new Vector3(0f, 12f, 0f), Quaternion.identity);
        Engine.Step(Scenes.Frame);
        Assert.True(shootingStar == null && meteor == null && flownOut == null);
        // Two ShootingStarBurst plays are expected, and each of the meeting pair leaves its own
        // explosion object.
        Assert.Equal(2, Count("Plays ShootingStarBurst"));
        Assert.NotNull(GameObject.Find("ShootingStarExplosion(Clone)"));
        Assert.NotNull(GameObject.Find("MeteorExplosion(Clone)"));
    }

    [Fact]
    public void GameOverShowsTheEndScreenAfterTheExplosionThenReplaysOrGoesBack()
    {
        Play(Menu.classicButton);
        Scenes.Run(2f);
        // The one tapped star scores 1; the round ends when the next star is missed, which
        // RunUntil waits for.
        Scenes.Tap(Scenes.Star().transform.position);
        RunUntil("Plays Explosion");
        // 0.9 s after the explosion the end screen is still hidden; by 1.05 s it shows.
        Scenes.Run(0.9f);
        Assert.False(Game.finalScoreText.gameObject.activeInHierarchy);
        Scenes.Run(0.15f);
        // No best is saved yet, so a score of 1 is a new best, reported to the classic board and
        // logged as a game_over event, followed by an interstitial.
        Assert.True(Game.newBestScoreImage.activeInHierarchy);
        Assert.Equal("1", Game.finalScoreText.text);
        Assert.Equal("Best score 1", Game.bestScoreText.text);
        Assert.Contains("LEADERBOARD_ID_CLASSIC: score 1 reported", log.ToString());
        Assert.Contains("game_over Classic [score, 1]", log.ToString());
        Assert.Contains("Interstitial ad shown", log.ToString());

        // A replay starts again at 0 with the end screen hidden.
        Game.loadGame();
        Engine.Step(Scenes.Frame);
        Assert.Equal("Score: 0", Game.scoreText.text);
        Assert.False(Game.finalScoreText.gameObject.activeInHierarchy);
        Game.loadMenu();
        Engine.Step(Scenes.Frame);
        Assert.Equal("Highscore: 1", Menu.highScoreText.text);
        // Back at the menu exactly one untagged object carries GlobalFunctions, so going from menu
        // to game and back adds no second one.
        Assert.Single(GameObject.FindGameObjectsWithTag("Untagged").Where(o => o.GetComponent<GlobalFunctions>() != null));
    }

    [Fact]
    public void ALowerScoreKeepsTheBestAndHidesTheNewBestImage()
    {
        // The saved best of 5 beats the 2 scored, so the best text keeps 5, the new-best image
        // stays hidden and nothing is reported to a leaderboard.
        SaveGame.Save("classichighscore", 5);
        Play(Menu.classicButton);
        ParticleController game = Scenes.PlayRound(2);
        Assert.Equal("2", game.finalScoreText.text);
        Assert.Equal("Best score 5", game.bestScoreText.text);
        Assert.False(game.newBestScoreImage.activeSelf);
        Assert.DoesNotContain("Leaderboard LEADERBOARD", log.ToString());
    }

    [Fact]
    public void AMissEndsTheRoundOnlyOnce()
    {
        Play(Menu.classicButton);
        Scenes.PlayRound(1);
        // A tap where the first star stood, after the round is over, and two more seconds add no
        // explosion, no pulsar explosion and no second game_over.
        Scenes.Tap(new Vector3(0f, 0f, -1f));
        Scenes.Run(2f);
        Assert.Equal(1, Count("Plays Explosion"));
        Assert.Equal(0, Count("PulsarExplosion"));
        Assert.Equal(1, Count("game_over"));
    }

    [Fact]
    public void NoInterstitialOnceAdsAreRemoved()
    {
        // The forever ad removal is bought first, so the round's game_over comes with no
        // interstitial.
        StandInStore.current.Approve(Purchaser.kProductIDForeverNoAd);
        Menu.RemoveAdForever();
        Play(Menu.classicButton);
        Scenes.PlayRound(1);
        Assert.Equal(1, Count("game_over"));
        Assert.Equal(0, Count("Interstitial ad shown"));
    }

    [Fact]
    public void SoundAndVibrationFollowTheSwitchesEvenOnSpace()
    {
        Play(Menu.classicButton);
        // With both switches on, the hit gives a StarBurst sound and a 100 ms vibration, and the
        // miss gives an Explosion and an 800 ms vibration.
        Scenes.PlayRound(1);
        Assert.Equal(1, Count("Plays StarBurst"));
        Assert.Equal(1, Count("Vibrates 100 ms"));
        Assert.Equal(1, Count("Plays Explosion"));
        Assert.Equal(1, Count("Vibrates 800 ms"));

        Game.loadMenu();
        Engine.Step(Scenes.Frame);
        // Both switches go off. The counts carry on from the first round, so one StarBurst, one
        // Explosion and two vibrations in all mean the second round added none.
        Flip(Menu.soundSwitch);
        Flip(Menu.vibeSwitch);
        Play(Menu.classicButton);
        Scenes.PlayRound(1);
        Assert.Equal(1, Count("Plays StarBurst"));
        Assert.Equal(2, Count("Vibrates"));
        Assert.Equal(1, Count("Plays Explosion"));

        // A Space press with sound off adds no Explosion play.
        Input.PressKey(KeyCode.Space);
        Engine.Step(Scenes.Frame);
        Assert.Equal(1, Count("Plays Explosion"));
    }
}
