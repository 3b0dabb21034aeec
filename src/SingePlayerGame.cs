/*
 * Sets up play on one screen on top of Game. SubclassStart picks endgame, two-player or placement
 * setup from static flags, checked in that order. SwitchGo runs after each move: it shows
 * end-of-game messages, updates the move counter and asks the engine to move when the side to move
 * is computer-controlled.
 */
using UnityEngine;

public class SingePlayerGame : Game {

	public static bool isDoublePlayerGame = false;
	public static bool isPlaceGame = false;

	public static bool isEndGame = false;
	public override void SubclassStart ()
	{
		UI.instance.Menu.SetActive (true);
		UI.instance.MoveNumText.SetActive (true);
		UI.instance.MoveTimeText.SetActive(false);
		if(isEndGame){
            UI.instance.CanJuButton();
            return;
       	}else if(isDoublePlayerGame)
		{
			Game.isRedComputer = false;
			Game.isBlackComputer = false;
			Game.myColor = 2;
		}
        else if (isPlaceGame)
        {
            UI.instance.PlaceButton();
        }
	}

	private void Next()
	{
		UI.instance.Next();
	}

	private void Replay()
	{
		UI.instance.CanJuButton();
	}
	
	public override void SwitchGo () {
        // In mode 2, the side to move after mate has lost. If that is myColor, the only choice is
        // Replay; otherwise the player may go on with Next or replay.
        if (isGameOver && mode == 2)
        {
            if(myColor == Position.sdPlayer)
                UI.instance.message.ShowMessage("很遗憾你输了，请再来一盘吧！", "是", new Vector2(0, 0), 60, 1, Replay);
            else
                UI.instance.message.ShowMessage("恭喜你赢了，是否进入下一关？", "是", new Vector2(0, 0), 60, 2, Next, Replay);
        }
        if (Position.isDraw())
        {
            if (mode == 2)
                UI.instance.message.ShowMessage("由于双方" + 100 + "步未吃子，判为和棋", "确定", new Vector2(0, 0), 60, 1, Replay);
            else
                UI.instance.message.ShowMessage("由于双方" + 100 + "步未吃子，判为和棋", "确定", new Vector2(0, 0), 60, 1);
            isGameOver = true;
        }
        ShowStep();
		// Mode 2 ignores the colour flags and always gives sdPlayer 1 to the engine.
		if (mode == 2) {
			if (Position.sdPlayer == 1) {
				TurnToComputer();
			}
		} else
			switch (Position.sdPlayer) {
			case 0:
				if (isRedComputer) {
					TurnToComputer();
				}
				break;
			case 1:
				if (isBlackComputer) {
					TurnToComputer();
				}
				break;
			}
	}
}
