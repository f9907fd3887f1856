/*
 * Names the shop logger and sets its level when it is constructed.
 */
using UnityEngine;

public class ShopLogger : LoggerSingleton<ShopLogger> 
{
	public ShopLogger()
	{
		LoggerSingleton<ShopLogger>.SetLoggerName("Shop");
		LoggerSingleton<ShopLogger>.SetLevel(20);
	}
}
