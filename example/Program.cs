using System;
using System.IO;
using UnityEngine;

// A short session: the menu on a first launch, Classic chosen, Play pressed, five stars tapped as
// they appear, the sixth left to pass, and the end screen's texts.
Scenes.Start(Path.Combine(Path.GetTempPath(), "startap-example-" + Guid.NewGuid().ToString("N")));
var menu = GameObject.Find("MainScript").GetComponent<MenuAnimations>();
Console.WriteLine($"Menu: {menu.playButtonText.text}, {menu.highScoreText.text}; remove ads for a month {menu.oneMonthPriceText.text}, for ever {menu.foreverPriceText.text}");
menu.ManualButtonClicked(menu.classicButton);
menu.loadGame();
ParticleController game = Scenes.PlayRound(5);
Console.WriteLine($"End screen: score {game.finalScoreText.text}, {game.bestScoreText.text}, new best shown: {game.newBestScoreImage.activeInHierarchy}");
