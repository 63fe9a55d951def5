-- Transfert_habitat: the tables and columns that the program reads and writes.
-- One script for the Habitat catalogue and for a remote site's catalogue (the same
-- product database; client_transfert is only read on Habitat). Only the columns the
-- code names are listed, with the primary keys its lookups imply. Plain statements,
-- each ending with ';', so that it runs on SQL Server and on the stand-in alike.

-- Remote sites (Habitat): FormSitesDistants, TransfertHabitat_SocietesFilles
CREATE TABLE client_transfert (
    ct_id int NOT NULL,
    ct_libelle varchar(50),
    ct_num_cli int,
    ct_adresse_ip varchar(100),
    ct_instance varchar(50),
    ct_catalogue varchar(100),
    ct_dern_transf datetime,
    ct_actif char(1),
    PRIMARY KEY (ct_id)
);

-- Parameters: ChargerParametresHabitat
CREATE TABLE societe (
    Soc_Id smallint NOT NULL,
    Soc_Nom_Courant varchar(50),
    PRIMARY KEY (Soc_Id)
);

CREATE TABLE tva (
    tva_id int NOT NULL,
    tva_taux decimal(18,4),
    PRIMARY KEY (tva_id)
);

-- Families and sub-families: GestionFamilles, GestionSousFamilles
CREATE TABLE plan_comptable (
    pc_poste varchar(20) NOT NULL,
    pc_intitule varchar(100),
    pc_actif char(1),
    PRIMARY KEY (pc_poste)
);

CREATE TABLE famille (
    fam_id smallint NOT NULL,
    fam_libelle varchar(50),
    fam_groupe smallint,
    fam_poste_produit varchar(20),
    fam_poste_charge varchar(20),
    fam_stat char(1),
    fam_compte_societe varchar(20),
    fam_majoration_pourc decimal(18,4),
    fam_majoration_unitaire decimal(18,4),
    fam_commission_vendeur decimal(18,4),
    fam_remise_caisse char(1),
    fam_commission_pet decimal(18,4),
    fam_releve_pet char(1),
    fam_remise_possible char(1),
    fam_actif char(1),
    fam_tva_defaut int,
    PRIMARY KEY (fam_id)
);

CREATE TABLE j_famille (
    jfam_id smallint,
    j_date datetime,
    jfam_poste_produit varchar(20)
);

CREATE TABLE sous_famille (
    soufam_id int NOT NULL,
    soufam_libelle varchar(50),
    soufam_famille smallint,
    PRIMARY KEY (soufam_id)
);

CREATE TABLE j_sous_famille (
    jsoufam_id int,
    j_date datetime
);

-- Articles: RecupArticles, GestionArticle, CreerRefs
CREATE TABLE article (
    art_id int NOT NULL,
    art_libelle varchar(100),
    art_famille smallint,
    art_conditionnement int,
    art_capacite decimal(18,4),
    art_unite varchar(10),
    art_rayon varchar(20),
    art_puaht decimal(18,4),
    art_pruht decimal(18,4),
    art_puvttc decimal(18,4),
    art_tva int,
    art_code_gestion char(1),
    art_valorisation_stock char(1),
    art_stock_min decimal(18,4),
    art_unite_commande decimal(18,4),
    art_date_creation datetime,
    art_util int,
    art_edition char(1),
    art_actif char(1),
    art_controler char(1),
    art_majoration decimal(18,4),
    art_promo char(1),
    art_type char(1),
    art_fournisseur int,
    art_coeff_port decimal(18,4),
    art_valeur_stk decimal(18,4),
    art_ecotaxe decimal(18,4),
    PRIMARY KEY (art_id)
);

CREATE TABLE j_article (
    jart_id int,
    j_date datetime,
    j_type char(1),
    jart_libelle varchar(100),
    jart_puaht decimal(18,4),
    jart_puvttc decimal(18,4),
    jart_capacite decimal(18,4),
    jart_unite varchar(10),
    jart_tva int
);

CREATE TABLE ref_article (
    ra_art int NOT NULL,
    ra_id int NOT NULL,
    ra_ref varchar(50),
    PRIMARY KEY (ra_art, ra_id)
);

CREATE TABLE j_ref_article (
    jra_art int,
    j_date datetime
);

CREATE TABLE article_vendable (
    av_article int NOT NULL,
    av_tva_fix char(1),
    PRIMARY KEY (av_article)
);

CREATE TABLE article_sous_famille (
    asf_art int NOT NULL,
    asf_sous_fam int NOT NULL,
    PRIMARY KEY (asf_art, asf_sous_fam)
);

CREATE TABLE stock (
    stk_id int NOT NULL,
    stk_libelle varchar(50),
    stk_ordre int,
    PRIMARY KEY (stk_id)
);

CREATE TABLE stock_article (
    sa_stock int,
    sa_art int,
    sa_ref varchar(50),
    sa_qte decimal(18,4),
    sa_date_control datetime,
    sa_dernier_mvt datetime,
    sa_mini decimal(18,4)
);

-- Client discounts and markups (Habitat): RecupPrixRemiseHT, RecupMajorationPrixVenteClient
CREATE TABLE remise_client (
    rc_cli int,
    rc_art int,
    rc_fam smallint,
    rc_sur_prix char(1),
    rc_pourc decimal(18,4),
    rc_unit decimal(18,4),
    rc_debut datetime,
    rc_fin datetime
);

CREATE TABLE remise_client_sous_famille (
    rcsf_cli int,
    rcsf_soufam int,
    rcsf_sur_prix char(1),
    rcsf_pourc decimal(18,4),
    rcsf_unit decimal(18,4),
    rcsf_debut datetime,
    rcsf_fin datetime
);

CREATE TABLE majo_prix_vente_client (
    mpvc_cli int,
    mpvc_art int,
    mpvc_fam smallint,
    mpvc_sur_prix char(1),
    mpvc_pourc decimal(18,4),
    mpvc_unit decimal(18,4),
    mpvc_debut datetime,
    mpvc_fin datetime
);

-- Orders (site -> Habitat): RemonterBonsCommandes
CREATE TABLE bon_commande (
    bc_id int NOT NULL,
    bc_date datetime,
    bc_cli int,
    bc_util int,
    bc_date_valid datetime,
    bc_poste int,
    bc_vendeur int,
    bc_date_liv datetime,
    bc_etat char(1),
    PRIMARY KEY (bc_id)
);

CREATE TABLE j_bon_commande (
    jbc_id int,
    j_date datetime
);

CREATE TABLE elem_bon_commande (
    ebc_bc int,
    ebc_ligne int,
    ebc_art int,
    ebc_ref varchar(50),
    ebc_libelle varchar(100),
    ebc_famille smallint,
    ebc_qte decimal(18,4),
    ebc_pruht decimal(18,4),
    ebc_ht decimal(18,2),
    ebc_tva decimal(18,2),
    ebc_remise decimal(18,4),
    ebc_ctva int,
    ebc_colis int
);

CREATE TABLE commentaire_bon_commande (
    combc_bc int,
    combc_ligne int,
    combc_comm varchar(255)
);

CREATE TABLE observation_bon_commande (
    obsbc_bc int,
    obsbc_num int,
    obsbc_libelle varchar(255)
);

CREATE TABLE personne (
    pers_id int NOT NULL,
    pers_nom varchar(50),
    pers_prenom varchar(50),
    pers_civ varchar(10),
    pers_tel varchar(20),
    pers_gsm varchar(20),
    pers_fax varchar(20),
    pers_email varchar(100),
    pers_adr1 varchar(100),
    pers_adr2 varchar(100),
    pers_cpost varchar(10),
    pers_BDIS varchar(50),
    pers_pays varchar(50),
    pers_date_naiss datetime,
    pers_lieu_naiss varchar(50),
    pers_effacer char(1),
    pers_refus char(1),
    PRIMARY KEY (pers_id)
);

CREATE TABLE client_credit (
    cc_id int NOT NULL,
    cc_pers int,
    PRIMARY KEY (cc_id)
);

CREATE TABLE adresse_livraison_client (
    adrl_cli int NOT NULL,
    adrl_pers int NOT NULL,
    PRIMARY KEY (adrl_cli, adrl_pers)
);

CREATE TABLE client_client_info (
    cci_client int NOT NULL,
    cci_personne int,
    cci_bc int,
    cci_bc_origine int NOT NULL,
    cci_mt_ttc decimal(18,2),
    cci_commercial_origine varchar(50),
    cci_mt_ht decimal(18,2),
    cci_mt_tva decimal(18,2),
    cci_fac_origine varchar(20),
    cci_etat_BC char(1),
    PRIMARY KEY (cci_client, cci_bc_origine)
);

CREATE TABLE vendeur (
    vend_id int NOT NULL,
    vend_libelle varchar(50),
    PRIMARY KEY (vend_id)
);

CREATE TABLE commercial (
    cm_id int NOT NULL,
    cm_vendeur int,
    PRIMARY KEY (cm_id)
);

-- Order extra information (both ways): GestionInfosCompl_BonCommande_SF / _Habitat
CREATE TABLE info_compl_bon_commande_habitat (
    icbc_bon int NOT NULL,
    icbc_commercial int,
    icbc_date_validite datetime,
    icbc_adr_livr int,
    icbc_date_livr datetime,
    icbc_date_pose datetime,
    icbc_contact varchar(100),
    icbc_devis varchar(20),
    icbc_facture varchar(20),
    icbc_ref_num_dossier varchar(50),
    icbc_prise_cote_ok char(1),
    icbc_date_cotes datetime,
    icbc_date_valid_cotes datetime,
    icbc_date_commande_electro datetime,
    icbc_etat_pose char(1),
    icbc_cloture char(1),
    icbc_prise_cote_termine char(1),
    icbc_annule char(1),
    icbc_date_reception_electro datetime,
    icbc_retrait_livr char(1),
    icbc_date_retour_pc datetime,
    icbc_sans_electro char(1),
    PRIMARY KEY (icbc_bon)
);

CREATE TABLE j_info_compl_bon_commande_habitat (
    jicbc_bon int,
    j_date datetime
);

-- After-sales / fitting files (both ways): RemonterSavPose, RedescendreSavPose
CREATE TABLE sav_pose (
    sp_id int NOT NULL,
    sp_client int,
    sp_date datetime,
    sp_poseur_1 int,
    sp_poseur_2 int,
    sp_poseur_3 int,
    sp_etat_dossier char(1),
    sp_bon_commande int,
    sp_bon_commande_ancien int,
    sp_facture int,
    sp_util int,
    sp_date_creation datetime,
    sp_date_pose_initiale datetime,
    sp_client_livre int,
    sp_vendeur int,
    sp_transf char(1),
    PRIMARY KEY (sp_id)
);

CREATE TABLE j_sav_pose (
    jsp_id int,
    j_date datetime
);

-- Payments (site -> Habitat): RemonterReglements
CREATE TABLE accompte_client (
    ac_id int NOT NULL,
    ac_bc int,
    ac_date datetime,
    ac_mode int,
    ac_montant decimal(18,2),
    PRIMARY KEY (ac_id)
);

CREATE TABLE j_accompte_client (
    jac_id int,
    j_date datetime
);

CREATE TABLE client_client_reglement (
    ccr_bc int,
    ccr_date datetime,
    ccr_mode int,
    ccr_montant decimal(18,2),
    ccr_id_accompte int
);

-- Preparation slips (Habitat -> site): CreationBonsPreparation, and the cancellation
-- of an order in GestionInfosCompl_BonCommande_SF
CREATE TABLE bon_preparation (
    bp_id int NOT NULL,
    bp_bon_commande int,
    bp_etat int,
    bp_date datetime,
    bp_date_valid datetime,
    bp_reliquat char(1),
    PRIMARY KEY (bp_id)
);

CREATE TABLE j_bon_preparation (
    jbp_id int,
    j_date datetime
);

CREATE TABLE etat_bon_preparation (
    ebp_id int NOT NULL,
    ebp_libelle varchar(50),
    ebp_couleur int,
    PRIMARY KEY (ebp_id)
);

CREATE TABLE elem_bon_preparation (
    ebp_bon int
);

CREATE TABLE remarque_bon_preparation (
    rbp_bon int
);

CREATE TABLE bon_livraison_commande (
    blc_id int NOT NULL,
    blc_bon_commande int,
    blc_etat char(1),
    PRIMARY KEY (blc_id)
);

-- Reseller invoices (Habitat facture_vente/vente -> site facture_achat/elem_achat):
-- DescendreFacturesRevendeur
CREATE TABLE facture_vente (
    fv_id int NOT NULL,
    fv_cli int,
    fv_fac_num varchar(20),
    fv_date datetime,
    PRIMARY KEY (fv_id)
);

CREATE TABLE j_facture_vente (
    jfv_id int,
    j_date datetime
);

CREATE TABLE vente (
    v_id int NOT NULL,
    v_fac varchar(20),
    v_art int,
    v_libelle varchar(100),
    v_qte decimal(18,4),
    v_ht decimal(18,2),
    v_tva decimal(18,2),
    PRIMARY KEY (v_id)
);

CREATE TABLE facture_achat (
    fa_id int NOT NULL,
    fa_fournisseur int,
    fa_date_facture datetime,
    fa_date_saisie datetime,
    fa_total_ht decimal(18,2),
    fa_total_tva decimal(18,2),
    fa_doc char(1),
    fa_util int,
    fa_ref_fac varchar(20),
    fa_enregistrement int,
    fa_stock int,
    fa_tva int,
    PRIMARY KEY (fa_id)
);

CREATE TABLE elem_achat (
    ea_fac int,
    ea_qte decimal(18,4),
    ea_ht decimal(18,2),
    ea_tva decimal(18,2),
    ea_art int,
    ea_ref varchar(50),
    ea_ligne int,
    ea_ecotaxe decimal(18,4),
    ea_colis int
);

-- Used only by methods that nothing calls: CreerElemsLots, UpdateElemsLots,
-- TransfertMibenixHabitat (Orsa catalogue)
CREATE TABLE elem_lot (
    el_lot int NOT NULL,
    el_art int NOT NULL,
    el_qte decimal(18,4),
    el_prix_ttc decimal(18,4),
    el_famille smallint,
    el_affiche_tiket char(1),
    PRIMARY KEY (el_lot, el_art)
);

CREATE TABLE j_elem_lot (
    jel_lot int,
    j_date datetime,
    j_type char(1),
    el_lot int,
    el_art int,
    el_qte decimal(18,4),
    el_prix_ttc decimal(18,4),
    el_famille smallint,
    el_affiche_tiket char(1)
);

CREATE TABLE journal_transfert_donnees (
    jtd_id int,
    jtd_date datetime,
    jtd_soc smallint,
    jtd_agence_origine int,
    jtd_agence_dest int,
    jtd_util int,
    jtd_succes bit,
    jtd_tentative int
);
