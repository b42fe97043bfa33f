/// <summary>
/// Holds main and secondary colour strings for five players plus a mobile pair, the same layout as
/// ConfigVO's player colours but without the mobile icon.
/// </summary>
public class ColorsVO
{
	public string player1Main;
	public string player1Secondary;
	
	public string player2Main;
	public string player2Secondary;
	
	public string player3Main;
	public string player3Secondary;
	
	public string player4Main;
	public string player4Secondary;
	
	public string player5Main;
	public string player5Secondary;
	
	public string mobileMain;
	public string mobileSecondary;
}
