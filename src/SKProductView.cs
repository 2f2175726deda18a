/*
 * Holds a product's identifier and price, both as plain strings.
 */
using UnityEngine;
using System;

public class SKProductView {
	
	public String productId;
	public String price;
}
