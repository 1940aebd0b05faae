/// <summary>
/// The screen sizes TestingHelper takes its screenshots at; currTestResolutionsIndex is the one in
/// use, -1 for the screen's own size.
/// </summary>
public class MUI_setup_Scaler
{
	[System.Serializable]
	public class TestResolution
	{
		public int width;
		public int height;
		public string screenshotName;

		public TestResolution(int w, int h)
		{
			width = w;
			height = h;
			screenshotName = w + "x" + h;
		}
	}

	[System.NonSerialized]
	public static int currTestResolutionsIndex = -1;

	[System.NonSerialized]
	public static TestResolution[] testResolutions = {
		new TestResolution(1024, 768),
		new TestResolution(1136, 640),
		new TestResolution(1280, 800),
		new TestResolution(1920, 1080),
		new TestResolution(2048, 1536)
	};
}
