/// <summary>
/// Base of the server-side rules of a session (GameMode). ApplicationManager creates it, ticks it
/// every frame and cleans it up; it reaches the shared data through ApplicationManager and the
/// current scene's GameManager.
/// </summary>
public abstract class ApplicationMode
{
	protected CoroutineKeeper m_coroutineKeeper;

	public GameData GameData
	{
		get { return ApplicationManager.Instance.Data; }
	}

	public GameplayDatabase GameplayDatabase
	{
		get { return ApplicationManager.Instance.GameplayDatabase; }
	}

	/// <summary>
	/// The LevelData of the scene loaded now, so it changes with every level load.
	/// </summary>
	public LevelData LevelData
	{
		get { return GameManager.Instance.LevelData; }
	}

	public virtual void Initialize(bool hostMigration)
	{
		m_coroutineKeeper = CoroutineKeeper.Create();
	}

	public abstract void Update();

	public virtual void CleanUp()
	{
		if(m_coroutineKeeper != null)
		{
			m_coroutineKeeper.Release();
			m_coroutineKeeper = null;
		}
	}
}
