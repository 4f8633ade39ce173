/*
 * Lays out and draws one store entry as a tappable button. An entry can have a background, title,
 * description, single price, optional icon, and a row of price icons with amounts. The constructor
 * treats position as the center and gives the top-left corner and size to the Button base. Each
 * Set or Add method measures its text or texture and computes a scale (never above 1) that fits it
 * into a fraction of the button. It also computes an origin that places it relative to the center;
 * which parts get laid out depends on the Type. HandleTap records which price icon lies nearest a
 * tap, and Draw renders every part that has been set around the shared center and rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameStateManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchRemoveGame2NameSpace.Screens
{
    class StoreItemButton : Button
    {
        /// <summary>
        /// Selects the layout. Each Set method handles only some values, and a part set under an
        /// unhandled value keeps its initial scale and origin.
        /// </summary>
        public enum Type
        {
            IconTitleDescriptionPrice,
            TitleDescriptionPrice,
            Title,
            TitleDescriptionPriceBoxes
        }
        
        /// <summary>
        /// One entry in the price row, keyed by ID. Its centroids and scales are computed by
        /// AddPrice and passed straight to SpriteBatch as origin and scale.
        /// </summary>
        class PriceData
        {
            public int ID;
            public string price;
            public Color color;
            public Vector2 priceCentroid;
            public Vector2 priceScale;
            public Texture2D icon;
            public Vector2 iconCentroid;
            public Vector2 iconScale;
        }

        private Game game;

        /// <summary>
        /// Title and description scales start at zero, so text whose layout case never runs is
        /// drawn at zero size.
        /// </summary>
        private Vector2 titleScale = Vector2.Zero;
        private Vector2 descriptionScale = Vector2.Zero;
        private float priceScale = 1f;
        private float iconScale = 1f;
        private Vector2 backgroundScale = Vector2.Zero;

        private SpriteFont titleFont;
        private SpriteFont descriptionFont;
        private SpriteFont priceFont;

        private Type type = Type.TitleDescriptionPrice;
        private Vector2 position = Vector2.Zero;
        private Vector2 origin = Vector2.Zero;
        private int width;
        private int height;
        private float rotation;

        private string title;
        private string description;
        private string price;

        private Vector2 backgroundCentroid = Vector2.Zero;
        private Vector2 titleCentroid = Vector2.Zero;
        private Vector2 descriptionCentroid = Vector2.Zero;
        private Vector2 priceCentroid = Vector2.Zero;
        private Vector2 iconCentroid = Vector2.Zero;

        private Color titleColor = Color.White;
        private Color descriptionColor = Color.White;
        private Color priceColor = Color.White;

        private Texture2D icon;
        private Texture2D background;

        private List<PriceData> priceDataList = new List<PriceData>();
        
        private float priceOpacity = 1f;
        private float priceIconOpacity = 1f;
        
        private bool isPurchased = false;

        private string purchasedString;

        private Vector2 purchasedStringCentroid = Vector2.Zero;

        private Color purchasedColor = Color.DimGray;

        /// <summary>
        /// ID of the price entry nearest the last tap inside the button. It keeps its previous
        /// value, initially 0, when the list is empty or the tap misses.
        /// </summary>
        private int tappedPriceID;

        public StoreItemButton(Game game, Type type, Vector2 position, int width, int height, float rotation)
            : base()
        {
            this.game = game;
            this.type = type;
            this.position = position;
            // position is the center and origin is the top-left corner. For example, center (240,
            // 400) with size 400×100 gives (40, 350). Position and Size are assigned before
            // SetTapArea is called.
            this.origin = position - new Vector2(width, height) / 2f;
            this.width = width;
            this.height = height;
            this.rotation = rotation;

            Position = origin;
            Size = new Vector2(width, height);
            SetTapArea();
        }

        public void SetTitle(string title, SpriteFont font, Color color)
        {
            this.title = title;
            this.titleFont = font;
            this.titleColor = color;

            Vector2 titleSize = titleFont.MeasureString(title);

            switch (type)
            {
                case Type.TitleDescriptionPrice:
                    {
                        // The fit box is 65% of the width by 40% of the height. The X scale also
                        // takes the Y limit, while Y keeps its own fit. A 520×50 title in a
                        // 400×100 button gets box 260×40 and scale (0.5, 0.8).
                        Vector2 titleMax = new Vector2(width * 0.65f, height * 0.4f);
                        float titleScaleX1 = (float)Math.Min(titleMax.X / titleSize.X, 1);
                        float titleScaleY = (float)Math.Min(titleMax.Y / titleSize.Y, 1);
                        titleScale = new Vector2(Math.Min(titleScaleX1, titleScaleY), titleScaleY);
                        // SpriteBatch multiplies the origin by the scale, so dividing the wanted
                        // on-screen offset by the scale converts it to unscaled text units. With
                        // width 400 and X scale 0.5, the origin X is 336 and the left edge lands
                        // 168 pixels left of center.
                        titleCentroid = new Vector2(width * 0.42f, height * 0.3f) / titleScale;
                    }
                    break;
                case Type.Title:
                    {
                        Vector2 titleMax = new Vector2(width * 0.8f, height * 0.6f);
                        float titleScaleX1 = (float)Math.Min(titleMax.X / titleSize.X, 1);
                        float titleScaleY = (float)Math.Min(titleMax.Y / titleSize.Y, 1);
                        titleScale = new Vector2(Math.Min(titleScaleX1, titleScaleY), titleScaleY);
                        // The origin is the text's own center, so the title is centered on the
                        // button at any scale.
                        titleCentroid = titleFont.MeasureString(title) / 2f;
                    }
                    break;
                case Type.TitleDescriptionPriceBoxes:
                    {
                        Vector2 titleMax = new Vector2(width * 0.65f, height * 0.3f);
                        float titleScaleX1 = (float)Math.Min(titleMax.X / titleSize.X, 1);
                        float titleScaleY = (float)Math.Min(titleMax.Y / titleSize.Y, 1);
                        titleScale = new Vector2(Math.Min(titleScaleX1, titleScaleY), titleScaleY);
                        // Centered horizontally. Only the Y offset is divided by the scale, which
                        // puts the text's top edge 46% of the height above center.
                        titleCentroid = new Vector2(titleFont.MeasureString(title).X / 2f, height * 0.46f / titleScaleY);
                    }
                    break;
            }
        }

        public void SetDescription(string description, SpriteFont font, Color color)
        {
            this.description = description;
            this.descriptionFont = font;
            this.descriptionColor = color;
            
            Vector2 descriptionSize;

            switch (type)
            {
                case Type.IconTitleDescriptionPrice:
                case Type.TitleDescriptionPrice:
                    {
                        // The fit box is 80% of the width by 20% of the height, with X limited as
                        // for the title.
                        Vector2 descriptionMax = new Vector2(width * 0.8f, height * 0.2f);
                        descriptionSize = descriptionFont.MeasureString(description);
                        float descriptionScaleX1 = (float)Math.Min(descriptionMax.X / descriptionSize.X, 1);
                        float descriptionScaleY = (float)Math.Min(descriptionMax.Y / descriptionSize.Y, 1);
                        descriptionScale = new Vector2(Math.Min(descriptionScaleX1, descriptionScaleY), descriptionScaleY);
                        // The negative Y term puts the top of the text 15% of the height below
                        // center. The added measured-height term moves it back up by that height
                        // times the Y scale squared once SpriteBatch scales the origin.
                        descriptionCentroid = new Vector2(width * 0.42f, height * -0.15f) / descriptionScale + new Vector2(0, descriptionSize.Y * descriptionScaleY);
                    }
                    break;
                case Type.TitleDescriptionPriceBoxes:
                    // Same fit with a 70% width box. The text is centered horizontally, and its Y
                    // offset follows the pattern above with 34% of the height.
                    Vector2 descriptionMax1 = new Vector2(width * 0.7f, height * 0.2f);
                    descriptionSize = descriptionFont.MeasureString(description);
                    float descriptionScaleX = (float)Math.Min(descriptionMax1.X / descriptionSize.X, 1);
                    float descriptionScaleY1 = (float)Math.Min(descriptionMax1.Y / descriptionSize.Y, 1);
                    descriptionScale = new Vector2(Math.Min(descriptionScaleX, descriptionScaleY1), descriptionScaleY1);
                    descriptionCentroid = new Vector2(descriptionFont.MeasureString(description).X / 2f, height * -0.34f / descriptionScaleY1) + new Vector2(0, descriptionSize.Y * descriptionScaleY1);
                    break;
            }
        }

        /// <summary>
        /// SetTitle must run first, because the label is measured with titleFont. Purchased dims
        /// price text to 10% and price icons to 20% opacity; clearing it restores both and removes
        /// the label.
        /// </summary>
        public void SetPurchased(bool isPurchased)
        {
            this.isPurchased = isPurchased;
            if (isPurchased)
            {
                priceOpacity = 0.1f;
                priceIconOpacity = 0.2f;
                purchasedString = Localization.String_Purchase_Purchased.ToUpper();
                purchasedStringCentroid = titleFont.MeasureString(purchasedString) / 2f;
            }
            else
            {
                priceOpacity = 1f;
                priceIconOpacity = 1f;
                purchasedString = null;
            }
        }

        public void SetPrice(string price, SpriteFont font, Color color)
        {
            this.price = price;
            this.priceFont = font;
            this.priceColor = color;

            switch (type)
            {
                case Type.IconTitleDescriptionPrice:
                case Type.TitleDescriptionPrice:
                    {
                        // A uniform scale fits the text into 14% of the width by 25% of the
                        // height. For other types priceScale stays 1 and the origin stays zero.
                        Vector2 priceSize = priceFont.MeasureString(price);
                        Vector2 priceMax = new Vector2(width * 0.14f, height * 0.25f);
                        float priceScaleX1 = (float)Math.Min(priceMax.X / priceSize.X, 1);
                        float priceScaleY1 = (float)Math.Min(priceMax.Y / priceSize.Y, 1);
                        priceScale = (float)Math.Min(priceScaleX1, priceScaleY1);
                        float priceScaledX = priceSize.X * priceScale;
                        // Dividing by the scale puts the text's right edge 40% of the width right
                        // of center and its top 26% of the height above center, whatever the text
                        // length.
                        priceCentroid = new Vector2(width * -0.4f + priceScaledX, height * 0.26f) / priceScale;
                    }
                    break;
            }
        }
        
        public void AddPrice(int priceDataID, Texture2D priceIcon, string priceString, Color priceColor, SpriteFont priceFont)
        {
            this.priceFont = priceFont;
            PriceData priceData = null;
            bool isNew = false;
            
            System.Console.WriteLine("priceDataID: " + priceDataID);
            System.Console.WriteLine("priceIcon: " + priceIcon);
            System.Console.WriteLine("priceString: " + priceString);
            System.Console.WriteLine("priceColor: " + priceColor);
            System.Console.WriteLine("priceFont: " + priceFont);

            // Looks up an existing entry by ID. Entries are only added for unseen IDs, so IDs stay
            // unique in the list.
            foreach (PriceData pd in priceDataList)
            {
                if (pd.ID == priceDataID)
                {
                    priceData = pd;
                }
            }

            if (priceData == null)
            {
                priceData = new PriceData();
                priceDataList.Add(priceData);
                priceData.ID = priceDataID;
                isNew = true;
            }

            // A null icon keeps the entry's current icon, so an update can change just the amount.
            // When the row is laid out below, every entry's icon size is read, so each icon must
            // be set by then.
            if(priceIcon != null)
            {
                priceData.icon = priceIcon;
            }
            priceData.price = priceString;
            priceData.color = priceColor;

            if (isNew)
            {
                // Adding an entry re-lays out the whole row. The summed icon widths and the
                // tallest icon height are fitted uniformly, capped at 1, into 90% of the width by
                // half the height.
                int c = priceDataList.Count;
                //Init centroid and scale
                Vector2 priceMax = new Vector2(width * 0.9f, height * 0.5f);
                Vector2 totalIconSize = Vector2.Zero;
                for (int i = 0; i < c; ++i)
                {
                    totalIconSize.X += priceDataList[i].icon.Width;
                    totalIconSize.Y = Math.Max(priceDataList[i].icon.Height, totalIconSize.Y);
                }
                float priceScaleX = (float)Math.Min(priceMax.X / totalIconSize.X, 1);
                float priceScaleY = (float)Math.Min(priceMax.Y / totalIconSize.Y, 1);
                float finalPriceScale = Math.Min(priceScaleX, priceScaleY);
                // For example, two 100×80 icons in a 400×100 button give a total of 200×80. Fits
                // of 1 and 0.625 yield a scale of 0.625 and a first centroid of (62.5, 25).
                float iconCentroidX = totalIconSize.X * 0.5f * finalPriceScale;
                float iconCentroidY = totalIconSize.Y * 0.5f * finalPriceScale;
                for (int i = 0; i < c; i++)
                {
                    priceData = priceDataList[i];
                    priceData.iconScale = new Vector2(finalPriceScale, finalPriceScale);
                    priceData.iconCentroid = new Vector2(iconCentroidX, iconCentroidY);
                    Vector2 priceTextMeasure = Vector2.Zero;
                    Vector2 priceMaxBound = Vector2.One;                
                    // With no price text the measure stays zero, the divisions below give
                    // infinity, and Min clamps both fits to 1.
                    if (priceData.price != null)
                    {
                        priceTextMeasure = priceFont.MeasureString(priceData.price);
                    }
                    float priceScaleX1 = (float)Math.Min(priceData.icon.Width * 0.6f / priceTextMeasure.X, 1);
                    float priceScaleY1 = (float)Math.Min(priceData.icon.Height * 0.7f / priceTextMeasure.Y, 1);
                    priceMaxBound = new Vector2(Math.Min(priceScaleX1, priceScaleY1), priceScaleY1);
                    // The text is fitted to 60% of its icon's width and 70% of its height, then
                    // multiplied by the icon scale so it shrinks with the icon.
                    priceMaxBound *= priceData.iconScale;
                    priceData.priceScale = priceMaxBound;
                    float iconWidth = priceData.icon.Width * priceData.iconScale.X;
                    float priceTextWidth = priceTextMeasure.X * priceData.priceScale.X;
                    float iconHeight = priceData.icon.Height * priceData.iconScale.Y;
                    float priceTextHeight = priceTextMeasure.Y * priceData.priceScale.Y;
                    // The offset comes from the icon centroid, the unscaled icon width and the
                    // scaled text width plus 10. It is divided component-wise by the text scale to
                    // turn it into unscaled text units.
                    priceData.priceCentroid = new Vector2(
                        priceData.iconCentroid.X - priceData.icon.Width + priceTextWidth + 10,
                        -2 + priceData.iconCentroid.Y) / priceMaxBound;
                    // Each following icon's centroid X drops by this icon's scaled width, so in
                    // the example the second icon gets X 0.
                    iconCentroidX -= priceDataList[i].icon.Width * finalPriceScale;
                }
            }
            else
            {
                // An update recomputes only this entry's text scale and offset, keeping its icon
                // scale and centroid from the last full layout.
                Vector2 priceTextMeasure = Vector2.Zero;
                Vector2 priceMaxBound = Vector2.One;

                if (priceData.price != null)
                {
                    priceTextMeasure = priceFont.MeasureString(priceData.price);
                }
                float priceScaleX1 = (float)Math.Min(priceData.icon.Width * 0.6f / priceTextMeasure.X, 1);
                float priceScaleY1 = (float)Math.Min(priceData.icon.Height * 0.7f / priceTextMeasure.Y, 1);
                priceMaxBound = new Vector2(Math.Min(priceScaleX1, priceScaleY1), priceScaleY1);
                priceMaxBound *= priceData.iconScale;
                priceData.priceScale = priceMaxBound;
                float iconWidth = priceData.icon.Width * priceData.iconScale.X;
                float priceTextWidth = priceTextMeasure.X * priceData.priceScale.X;
                float iconHeight = priceData.icon.Height * priceData.iconScale.Y;
                float priceTextHeight = priceTextMeasure.Y * priceData.priceScale.Y;
                priceData.priceCentroid = new Vector2(
                    priceData.iconCentroid.X - priceData.icon.Width + priceTextWidth + 10,
                    -2 + priceData.iconCentroid.Y) / priceMaxBound;
            }
        }


        public void SetIcon(string iconName, ContentManager contentManager)
        {
            // Loads from the graphics folder and fits the texture uniformly into 20% of the width
            // by 70% of the height, capped at 1.
            icon = contentManager.Load<Texture2D>("graphics/" + iconName);
            Vector2 iconSize = new Vector2(icon.Width, icon.Height);
            Vector2 iconMax = new Vector2(width * 0.2f, height * 0.7f);
            float iconScaleX = (float)Math.Min(iconMax.X / iconSize.X, 1);
            float iconScaleY = (float)Math.Min(iconMax.Y / iconSize.Y, 1);
            iconScale = Math.Min(iconScaleX, iconScaleY);
            iconCentroid = new Vector2(width * 0.5f, 0);
        }

        public void SetBackground(Texture2D background)
        {
            this.background = background;
            Vector2 backgroundSize = new Vector2(background.Width, background.Height);
            // X and Y are scaled separately so the background stretches to exactly the button
            // size. For example, a 200×50 texture in a 400×100 button gets (2, 2).
            backgroundScale = new Vector2((float)width / background.Width, (float)height / background.Height);

            backgroundCentroid = Global.GetTextureCentroid(background);
        }

        public int GetTappedPriceID()
        {
            return tappedPriceID;
        }

        public override bool HandleTap(Point tap)
        {
            // A tap in either the primary or the secondary tap area selects a price.
            if (TapArea.Contains(tap) || SecondaryTapArea.Contains(tap))
            {
                Vector2 tapAreaCenter = new Vector2(TapArea.Center.X, TapArea.Center.Y);
                Vector2 priceCenter = new Vector2(0, 0);
                Vector2 t = new Vector2(tap.X, tap.Y);
                float distance = float.MaxValue;
                float minDistance = float.MaxValue;
                foreach (PriceData pd in priceDataList)
                {
                    // Each icon's position is estimated from the tap area center minus its
                    // centroid plus half its unscaled texture size. The entry with the smallest
                    // distance wins.
                    distance = Vector2.Distance(tapAreaCenter - pd.iconCentroid + new Vector2(pd.icon.Bounds.Center.X, pd.icon.Bounds.Center.Y), t);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        tappedPriceID = pd.ID;
                    }
                }
            }

            // The base result is returned whether or not a price was picked.
            return base.HandleTap(tap);
        }

        /// <summary>
        /// All parts share the button center and rotation. Layer depths are 0.3 for the background,
        /// 0.2 for text and 0.1 for icons.
        /// </summary>
        public override void Draw(GameScreen screen, int verticalOffset)
        {
            SpriteBatch spriteBatch = screen.ScreenManager.SpriteBatch;

            if (background != null)
            {
                // Alpha feeds the RGB channels at full opacity, so the background darkens rather
                // than turning transparent as Alpha drops.
                spriteBatch.Draw(background, position, background.Bounds, new Color(Alpha, Alpha, Alpha), rotation, backgroundCentroid, backgroundScale, SpriteEffects.None, 0.3f);
            }

            if (title != null)
            {
                spriteBatch.DrawString(titleFont, title, position, titleColor * Alpha, rotation, titleCentroid, titleScale, SpriteEffects.None, 0.2f);
            }

            if (description != null)
            {
                spriteBatch.DrawString(descriptionFont, description, position, descriptionColor * Alpha, rotation, descriptionCentroid, descriptionScale, SpriteEffects.None, 0.2f);
            }

            if (price != null)
            {
                spriteBatch.DrawString(priceFont, price, position, priceColor * Alpha, rotation, priceCentroid, priceScale, SpriteEffects.None, 0.2f);
            }

            foreach (PriceData priceData in priceDataList)
            {
                if (priceData.icon != null)
                {
                    // Price icons and amounts combine Alpha with the opacities set by
                    // SetPurchased.
                    spriteBatch.Draw(priceData.icon, position, priceData.icon.Bounds, Color.White * Alpha * priceIconOpacity, rotation, priceData.iconCentroid, priceData.iconScale, SpriteEffects.None, 0.1f);
                }

                if (priceData.price != null)
                {
                    spriteBatch.DrawString(priceFont, priceData.price, position, priceData.color * Alpha * priceOpacity, rotation, priceData.priceCentroid, priceData.priceScale, SpriteEffects.None, 0.2f);
                }
            }

            if (purchasedString != null)
            {
                // The purchased label is drawn unscaled in the title font, centered on the button.
                spriteBatch.DrawString(titleFont, purchasedString, position, purchasedColor * Alpha, rotation, purchasedStringCentroid, Vector2.One, SpriteEffects.None, 0.2f);
            }

            if (icon != null)
            {
                spriteBatch.Draw(icon, position, icon.Bounds, Color.White * Alpha, rotation, iconCentroid, iconScale, SpriteEffects.None, 0.1f);
            }
        }
    }
}
