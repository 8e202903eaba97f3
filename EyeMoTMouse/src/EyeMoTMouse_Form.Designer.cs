namespace EyeMoTMouse_Net5_20210130
{
    partial class EyeMoTMouse_Form
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EyeMoTMouse_Form));
            this.Tracker_label = new System.Windows.Forms.Label();
            this.Build_Day_label = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.b_0 = new System.Windows.Forms.Button();
            this.b_1 = new System.Windows.Forms.Button();
            this.b_2 = new System.Windows.Forms.Button();
            this.b_3 = new System.Windows.Forms.Button();
            this.b_4 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cal_btn_miyasuku2 = new System.Windows.Forms.Button();
            this.cal_btn_miyasuku1 = new System.Windows.Forms.Button();
            this.cal_button = new System.Windows.Forms.Button();
            this.Close_Button = new System.Windows.Forms.Button();
            this.Minimize_Button = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // Tracker_label
            // 
            this.Tracker_label.AutoSize = true;
            this.Tracker_label.Font = new System.Drawing.Font("Yu Gothic UI", 20F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.Tracker_label.Location = new System.Drawing.Point(10, 9);
            this.Tracker_label.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.Tracker_label.Name = "Tracker_label";
            this.Tracker_label.Size = new System.Drawing.Size(111, 37);
            this.Tracker_label.TabIndex = 1;
            this.Tracker_label.Text = "Tracker:";
            // 
            // Build_Day_label
            // 
            this.Build_Day_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.Build_Day_label.AutoSize = true;
            this.Build_Day_label.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.Build_Day_label.Location = new System.Drawing.Point(432, 9);
            this.Build_Day_label.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.Build_Day_label.Name = "Build_Day_label";
            this.Build_Day_label.Size = new System.Drawing.Size(108, 15);
            this.Build_Day_label.TabIndex = 14;
            this.Build_Day_label.Text = "Build 22 APR, 2021";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.b_0);
            this.groupBox1.Controls.Add(this.b_1);
            this.groupBox1.Controls.Add(this.b_2);
            this.groupBox1.Controls.Add(this.b_3);
            this.groupBox1.Controls.Add(this.b_4);
            this.groupBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.groupBox1.Location = new System.Drawing.Point(12, 59);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(538, 124);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Smoothness";
            // 
            // b_0
            // 
            this.b_0.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.b_0.ForeColor = System.Drawing.SystemColors.ControlText;
            this.b_0.Location = new System.Drawing.Point(454, 46);
            this.b_0.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.b_0.Name = "b_0";
            this.b_0.Size = new System.Drawing.Size(60, 60);
            this.b_0.TabIndex = 4;
            this.b_0.Text = "5";
            this.b_0.UseVisualStyleBackColor = false;
            this.b_0.Click += new System.EventHandler(this.Button_Change);
            // 
            // b_1
            // 
            this.b_1.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.b_1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.b_1.Location = new System.Drawing.Point(348, 46);
            this.b_1.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.b_1.Name = "b_1";
            this.b_1.Size = new System.Drawing.Size(60, 60);
            this.b_1.TabIndex = 3;
            this.b_1.Text = "4";
            this.b_1.UseVisualStyleBackColor = false;
            this.b_1.Click += new System.EventHandler(this.Button_Change);
            // 
            // b_2
            // 
            this.b_2.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.b_2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.b_2.Location = new System.Drawing.Point(239, 46);
            this.b_2.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.b_2.Name = "b_2";
            this.b_2.Size = new System.Drawing.Size(60, 60);
            this.b_2.TabIndex = 2;
            this.b_2.Text = "3";
            this.b_2.UseVisualStyleBackColor = false;
            this.b_2.Click += new System.EventHandler(this.Button_Change);
            // 
            // b_3
            // 
            this.b_3.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.b_3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.b_3.Location = new System.Drawing.Point(131, 46);
            this.b_3.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.b_3.Name = "b_3";
            this.b_3.Size = new System.Drawing.Size(60, 60);
            this.b_3.TabIndex = 1;
            this.b_3.Text = "2";
            this.b_3.UseVisualStyleBackColor = false;
            this.b_3.Click += new System.EventHandler(this.Button_Change);
            // 
            // b_4
            // 
            this.b_4.BackColor = System.Drawing.SystemColors.ButtonShadow;
            this.b_4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.b_4.Location = new System.Drawing.Point(28, 46);
            this.b_4.Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.b_4.Name = "b_4";
            this.b_4.Size = new System.Drawing.Size(60, 60);
            this.b_4.TabIndex = 0;
            this.b_4.Text = "1";
            this.b_4.UseVisualStyleBackColor = false;
            this.b_4.Click += new System.EventHandler(this.Button_Change);
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.cal_btn_miyasuku2);
            this.groupBox2.Controls.Add(this.cal_btn_miyasuku1);
            this.groupBox2.Controls.Add(this.cal_button);
            this.groupBox2.Font = new System.Drawing.Font("Microsoft Sans Serif", 20F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.groupBox2.Location = new System.Drawing.Point(12, 211);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(538, 124);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Calibration";
            // 
            // cal_btn_miyasuku2
            // 
            this.cal_btn_miyasuku2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cal_btn_miyasuku2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.cal_btn_miyasuku2.Location = new System.Drawing.Point(300, 46);
            this.cal_btn_miyasuku2.Name = "cal_btn_miyasuku2";
            this.cal_btn_miyasuku2.Size = new System.Drawing.Size(214, 60);
            this.cal_btn_miyasuku2.TabIndex = 3;
            this.cal_btn_miyasuku2.Text = "OnePoint";
            this.cal_btn_miyasuku2.UseVisualStyleBackColor = false;
            this.cal_btn_miyasuku2.Visible = false;
            this.cal_btn_miyasuku2.Click += new System.EventHandler(this.cal_btn_miyasuku2_Click);
            // 
            // cal_btn_miyasuku1
            // 
            this.cal_btn_miyasuku1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cal_btn_miyasuku1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.cal_btn_miyasuku1.Location = new System.Drawing.Point(28, 46);
            this.cal_btn_miyasuku1.Name = "cal_btn_miyasuku1";
            this.cal_btn_miyasuku1.Size = new System.Drawing.Size(214, 60);
            this.cal_btn_miyasuku1.TabIndex = 2;
            this.cal_btn_miyasuku1.Text = "Normal";
            this.cal_btn_miyasuku1.UseVisualStyleBackColor = false;
            this.cal_btn_miyasuku1.Visible = false;
            this.cal_btn_miyasuku1.Click += new System.EventHandler(this.cal_btn_miyasuku1_Click);
            // 
            // cal_button
            // 
            this.cal_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.cal_button.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.cal_button.Location = new System.Drawing.Point(131, 46);
            this.cal_button.Name = "cal_button";
            this.cal_button.Size = new System.Drawing.Size(277, 60);
            this.cal_button.TabIndex = 1;
            this.cal_button.Text = "QuickCalibration";
            this.cal_button.UseVisualStyleBackColor = false;
            this.cal_button.Visible = false;
            this.cal_button.Click += new System.EventHandler(this.cal_button_tobii_Click);
            // 
            // Close_Button
            // 
            this.Close_Button.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Close_Button.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.Close_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 24.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Close_Button.Location = new System.Drawing.Point(12, 367);
            this.Close_Button.Name = "Close_Button";
            this.Close_Button.Size = new System.Drawing.Size(250, 82);
            this.Close_Button.TabIndex = 17;
            this.Close_Button.Text = "Exit [esc]";
            this.Close_Button.UseVisualStyleBackColor = false;
            this.Close_Button.Click += new System.EventHandler(this.Close_Button_Click);
            // 
            // Minimize_Button
            // 
            this.Minimize_Button.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.Minimize_Button.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.Minimize_Button.Font = new System.Drawing.Font("Microsoft Sans Serif", 24.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.Minimize_Button.Location = new System.Drawing.Point(300, 367);
            this.Minimize_Button.Name = "Minimize_Button";
            this.Minimize_Button.Size = new System.Drawing.Size(250, 82);
            this.Minimize_Button.TabIndex = 18;
            this.Minimize_Button.Text = "Minimize";
            this.Minimize_Button.UseVisualStyleBackColor = false;
            this.Minimize_Button.Click += new System.EventHandler(this.Minimize_Button_Click);
            // 
            // EyeMoTMouse_Form
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(562, 461);
            this.Controls.Add(this.Minimize_Button);
            this.Controls.Add(this.Close_Button);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Build_Day_label);
            this.Controls.Add(this.Tracker_label);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "EyeMoTMouse_Form";
            this.Text = "EyeMoTMouse_20210422";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.EyeMoTMouse_Form_FormClosed);
            this.Load += new System.EventHandler(this.EyeMoTMouse_Form_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.EyeMoTMouse_Form_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label Tracker_label;
        private System.Windows.Forms.Label Build_Day_label;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button b_4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button cal_button;
        private System.Windows.Forms.Button Close_Button;
        private System.Windows.Forms.Button Minimize_Button;
        private System.Windows.Forms.Button cal_btn_miyasuku1;
        private System.Windows.Forms.Button cal_btn_miyasuku2;
        private System.Windows.Forms.Button b_0;
        private System.Windows.Forms.Button b_1;
        private System.Windows.Forms.Button b_2;
        private System.Windows.Forms.Button b_3;
    }
}
